/*
 * Lists the IDs of log messages for a given start time. Each get_ByIndex call builds a new
 * LogMessage that reads itself from storage. Refresh can be called again to reload the ID list
 * with the same start time.
 */
namespace MSSQLDrvDotNet
{
    using System;
    using System.Collections.Generic;

    public class ReplLogMessages
    {
        private List<int> FList;
        private DateTime FDateTimeAfter;
        protected StorageNet FStorage;

        public ReplLogMessages(StorageNet AStorage, DateTime aDateTimeAfter)
        {
            this.FStorage = AStorage;
            this.FDateTimeAfter = aDateTimeAfter;
            this.Refresh();
        }

        public bool Refresh()
        {
            return this.FStorage._Repl_EnumLogMessages(this.FDateTimeAfter, out this.FList);
        }

        protected virtual object CreateLogMessage(int AID)
        {
            return new LogMessage(this.FStorage, AID);
        }

        public int Count
        {
            get
            {
                return this.FList.Count;
            }
        }

        public LogMessage get_ByIndex(int aIndex)
        {
            LogMessage message = null;
            // Out-of-range indexes give null instead of throwing.
            if ((aIndex >= 0) && (aIndex < this.FList.Count))
            {
                message = (LogMessage) this.CreateLogMessage(this.FList[aIndex]);
            }
            return message;
        }
    }
}
