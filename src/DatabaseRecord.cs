/*
 * Wraps one stored record of a device adapter. It caches the record's time, status and index from
 * the storage, and builds a DatabaseValues for the record's parameter values on first access.
 * FDBType picks between two families of storage calls: 0 uses the _Record_ calls and any other
 * value uses the _Record_Cur_ calls, and the value is passed on to the values object. Property
 * setters write to storage first and change the cached field only when the call succeeds.
 */
namespace MSSQLDrvDotNet
{
    using System;
    using System.Collections.Generic;

    public class DatabaseRecord : RootContainer
    {
        protected int FDeviceID;
        protected int FAdapterID;
        protected int FRecordID;
        protected int FStatus;
        protected int FRecordIndex;
        protected int FDBType;
        private DateTime FRecTime;
        /// <summary>
        /// Parameter IDs supplied by the owner, handed unchanged to DatabaseValues, which makes one
        /// entry per ID.
        /// </summary>
        protected List<int> FParams;
        private DatabaseValues FValues;

        public DatabaseRecord(StorageNet AStorage, int ADeviceID, int AAdapterID, int ARecordID, int ADBType, List<int> AParams) : base(AStorage)
        {
            this.FDeviceID = ADeviceID;
            this.FAdapterID = AAdapterID;
            this.FRecordID = ARecordID;
            this.FParams = AParams;
            this.FDBType = ADBType;
            // Refresh runs inside the constructor, so the cached fields are filled, or set to the
            // failure defaults, before the object is returned.
            this.Refresh();
        }

        public override bool Refresh()
        {
            bool flag;
            if (this.FDBType == 0)
            {
                flag = base.Storage._Record_Get(this.FRecordID, out this.FRecTime, out this.FStatus, out this.FRecordIndex);
            }
            else
            {
                flag = base.Storage._Record_Cur_Get(this.FRecordID, out this.FRecTime, out this.FStatus, out this.FRecordIndex);
            }
            // On a failed read the cache is reset so no stale values remain: the time becomes the
            // default DateTime, and status and index become -1.
            if (!flag)
            {
                this.FRecTime = new DateTime();
                this.FStatus = -1;
                this.FRecordIndex = -1;
            }
            else if (this.FValues != null)
            {
                // Values are reloaded only if ParamValues was already read; otherwise they load
                // fresh on first access.
                this.FValues.Refresh();
            }
            return flag;
        }

        /// <summary>
        /// Virtual so a subclass can supply its own values object; ParamValues casts the result to
        /// DatabaseValues.
        /// </summary>
        protected virtual object CreateDatabaseValues()
        {
            return new DatabaseValues(base.Storage, this.FDeviceID, this.FAdapterID, this.FRecordID, this.FDBType, this.FParams);
        }

        public DateTime DateTime
        {
            get
            {
                return this.FRecTime;
            }
            set
            {
                // The storage write comes first, and the cached time changes only if that write
                // reports success.
                if (base.Storage._Record_SetTime(this.FRecordID, value, this.FDBType))
                {
                    this.FRecTime = value;
                }
            }
        }

        public int ID
        {
            get
            {
                return this.FRecordID;
            }
        }

        public DatabaseValues ParamValues
        {
            get
            {
                if (this.FValues == null)
                {
                    this.FValues = (DatabaseValues) this.CreateDatabaseValues();
                }
                return this.FValues;
            }
        }

        public int Status
        {
            get
            {
                return this.FStatus;
            }
            set
            {
                if (base.Storage._Record_SetStatus(this.FRecordID, value))
                {
                    this.FStatus = value;
                }
            }
        }

        /// <summary>
        /// Exposes the record index loaded by Refresh, not the storage ID that the ID property
        /// returns.
        /// </summary>
        public int RecordID
        {
            get
            {
                return this.FRecordIndex;
            }
            set
            {
                if (base.Storage._Record_SetIndex(this.FRecordID, value))
                {
                    this.FRecordIndex = value;
                }
            }
        }

        public bool Drop()
        {
            return base.Storage._Record_Delete(this.FRecordID);
        }

        public string Name
        {
            get
            {
                // The name is the cached timestamp in the current culture's default format.
                return this.FRecTime.ToString();
            }
            set
            {
            }
        }

        public bool Update()
        {
            return true;
        }
    }
}
