namespace MSSQLDrvDotNet
{
    using System;

    public class LogMessage
    {
        private StorageNet FStorage;
        private TMessageLogRec FRec;

        public string DeviceName
        {
            get
            {
                string str;
                if (this.FRec.ID_Device < 0)
                {
                    str = "";
                }
                else
                {
                    Device obj2 = this.FStorage.Devices.ByID(this.FRec.ID_Device);
                    if (obj2 != null)
                    {
                        str = obj2.Name;
                    }
                    else
                    {
                        str = "";
                    }
                }
                return str;
            }
        }

        public LogMessage(StorageNet AStorage, int AID)
        {
            this.FStorage = AStorage;
            this.FRec.ID = AID;
            this.Refresh();
        }

        public bool Refresh()
        {
            bool flag = this.FStorage._Log_GetMessage(ref this.FRec);
            if (!flag)
            {
                this.FRec.IsDeleted = true;
            }
            return flag;
        }

        public DateTime DateTime
        {
            get
            {
                return this.FRec.Time;
            }
        }

        public string Message
        {
            get
            {
                return this.FRec.Msg;
            }
        }

        public string UserName
        {
            get
            {
                return "";
            }
        }

        public int ID
        {
            get
            {
                return this.FRec.ID;
            }
        }

        public int ID_Device
        {
            get
            {
                return this.FRec.ID_Device;
            }
        }

        public DateTime MsgTime
        {
            get
            {
                return this.FRec.Time;
            }
        }

        public int Status
        {
            get
            {
                return this.FRec.Status;
            }
        }

        public string Msg
        {
            get
            {
                return this.FRec.Msg;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this.FRec.IsDeleted;
            }
        }
    }
}
