/*
 * Lists the message IDs of one log session, read once at construction. Each ByIndex call builds a
 * new LogMessage that reads itself from storage, so two calls for the same index give two separate
 * objects.
 */
namespace MSSQLDrvDotNet
{
    using System;
    using System.Collections.Generic;

    public class LogSessionMessages
    {
        private List<int> FList;
        protected StorageNet FStorage;
        private int FID;

        public LogSessionMessages(StorageNet AStorage, int AID)
        {
            this.FStorage = AStorage;
            this.FID = AID;
            this.Refresh();
        }

        private bool Refresh()
        {
            return this.FStorage._Log_EnumMessages(this.FID, out this.FList);
        }

        protected virtual object CreateLogMessage(int AID)
        {
            return new LogMessage(this.FStorage, AID);
        }

        public LogMessage ByIndex(int AIndex)
        {
            // Out-of-range indexes give null instead of throwing.
            if ((AIndex >= 0) && (AIndex < this.FList.Count))
            {
                return (LogMessage) this.CreateLogMessage(this.FList[AIndex]);
            }
            return null;
        }

        public int Count
        {
            get
            {
                return this.FList.Count;
            }
        }
    }
}
