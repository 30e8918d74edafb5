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
                string name;
                // A negative device ID gives an empty name, and so does an ID that isn't found in
                // Devices.
                if (this.FRec.ID_Device < 0)
                {
                    name = "";
                }
                else
                {
                    // The device is looked up again on every read of the property.
                    Device device = this.FStorage.Devices.ByID(this.FRec.ID_Device);
                    if (device != null)
                    {
                        name = device.Name;
                    }
                    else
                    {
                        name = "";
                    }
                }
                return name;
            }
        }

        /// <summary>
        /// Holds one log message read from storage by ID. The constructor sets only FRec.ID, and
        /// Refresh passes the whole record by ref so the storage can fill in the other fields.
        /// </summary>
        public LogMessage(StorageNet AStorage, int AID)
        {
            this.FStorage = AStorage;
            this.FRec.ID = AID;
            this.Refresh();
        }

        public bool Refresh()
        {
            // FRec is passed by ref because its ID is the key for the lookup.
            bool flag = this.FStorage._Log_GetMessage(ref this.FRec);
            if (!flag)
            {
                // A failed read marks the record as deleted instead of throwing; IsDeleted is the
                // only failure signal kept on the object.
                this.FRec.IsDeleted = true;
            }
            return flag;
        }

        /// <summary>
        /// DateTime and MsgTime return the same field, and so do Message and Msg.
        /// </summary>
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
