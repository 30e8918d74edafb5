/*
 * Lists the IDs of log sessions for a start time, read once at construction. Each ByIndex call
 * creates a new LogSession, which reads itself from storage.
 */
namespace MSSQLDrvDotNet
{
    using System;
    using System.Collections.Generic;

    public class LogSessions
    {
        /// <summary>
        /// Starts empty and is then replaced by the out list from the enumeration.
        /// </summary>
        private List<int> FList = new List<int>();
        private DateTime FTimeFrom;
        protected StorageNet FStorage;

        public LogSessions(StorageNet AStorage, DateTime ATimeFrom)
        {
            this.FStorage = AStorage;
            this.FTimeFrom = ATimeFrom;
            this.Refresh();
        }

        private bool Refresh()
        {
            return this.FStorage._Log_EnumSessions(this.FTimeFrom, out this.FList);
        }

        protected virtual object CreateLogSession(int AID)
        {
            return new LogSession(this.FStorage, AID);
        }

        public void DeleteSession(int aIndex)
        {
            // Deletes in storage by the ID at aIndex, but the ID stays in FList, so Count and
            // ByIndex still include it on this object.
            this.FStorage._Log_DropSession(this.FList[aIndex]);
        }

        public LogSession ByIndex(int AIndex)
        {
            LogSession session = null;
            // Out-of-range indexes give null instead of throwing.
            if ((AIndex >= 0) && (AIndex < this.FList.Count))
            {
                session = (LogSession) this.CreateLogSession(this.FList[AIndex]);
            }
            return session;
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
