/*
 * Holds one log session read from storage by ID and exposes its station, user, timing and state
 * fields as read-only properties. Refresh is private and only the constructor calls it, so the
 * data is fixed at creation. The session's messages are loaded only on the first read of Messages,
 * as a LogSessionMessages list for this session's ID.
 */
namespace MSSQLDrvDotNet
{
    using System;

    public class LogSession
    {
        protected TSessionLogRec FRec;
        protected StorageNet FStorage;
        private LogSessionMessages FMessages;

        public LogSession(StorageNet AStorage, int AID)
        {
            this.FStorage = AStorage;
            this.FRec.ID = AID;
            // ID and Loaded are set before the by-ref read, so the storage call receives FRec with
            // them in place.
            this.FRec.Loaded = false;
            this.Refresh();
        }

        private bool Refresh()
        {
            bool flag = this.FStorage._Log_GetSession(ref this.FRec);
            if (!flag)
            {
                // A failed read marks the session as deleted instead of throwing.
                this.FRec.IsDeleted = true;
            }
            return flag;
        }

        /// <summary>
        /// Virtual so a subclass can supply its own message list; Messages casts the result.
        /// </summary>
        protected virtual object CreateLogSessionMessages()
        {
            return new LogSessionMessages(this.FStorage, this.FRec.ID);
        }

        public int ID
        {
            get
            {
                return this.FRec.ID;
            }
        }

        public int CompID
        {
            get
            {
                return this.FRec.CompID;
            }
        }

        public int UserID
        {
            get
            {
                return this.FRec.UserID;
            }
        }

        public string StationName
        {
            get
            {
                // StationName returns the stored computer name.
                return this.FRec.CompName;
            }
        }

        public string UserName
        {
            get
            {
                return this.FRec.UserName;
            }
        }

        public string UserLogin
        {
            get
            {
                return this.FRec.UserLogin;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return this.FRec.StartTime;
            }
        }

        public DateTime FinishTime
        {
            get
            {
                return this.FRec.FinishTime;
            }
        }

        public bool IsSessionFinished
        {
            get
            {
                return this.FRec.IsFinished;
            }
        }

        public string ProgTitle
        {
            get
            {
                return this.FRec.ProgTitle;
            }
        }

        public LogSessionMessages Messages
        {
            get
            {
                if (this.FMessages == null)
                {
                    this.FMessages = (LogSessionMessages) this.CreateLogSessionMessages();
                }
                return this.FMessages;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this.FRec.IsDeleted;
            }
        }

        public bool Active
        {
            get
            {
                return this.FRec.Active;
            }
        }
    }
}
