/*
 * Gives access to the records of one device adapter. It loads the adapter's parameter IDs, finds
 * records through the storage by date, position or parameter value, and wraps each found record ID
 * in a DatabaseRecord. GetRecord reuses a DatabaseRecord that FList already holds for that ID and
 * otherwise creates one and adds it. As a result, repeated lookups of one ID return the same
 * object while it stays in the list. New records are added only when CheckRecordCount allows it,
 * and FCnt keeps the count used for that check.
 */
namespace MSSQLDrvDotNet
{
    using System;
    using System.Collections.Generic;

    public class GroupDatabase : RootContainer
    {
        protected int FDeviceID;
        protected int FAdapterID;
        protected int FDBType;
        /// <summary>
        /// Cached record count, where -1 means not yet read. CheckRecordCount loads it on first use
        /// and each successful CreateRecord call adds one to it.
        /// </summary>
        internal int FCnt;
        /// <summary>
        /// Parameter IDs from the last Refresh, or null after a failed one. They are passed to each
        /// DatabaseRecord created here, and records created earlier keep the list they were given.
        /// </summary>
        protected List<int> FParameters;

        public GroupDatabase(StorageNet AStorage, int ADeviceID, int AAdapterID, int ADBType) : base(AStorage)
        {
            this.FAdapterID = AAdapterID;
            this.FDeviceID = ADeviceID;
            this.FDBType = ADBType;
            this.FList.MaxCapacity = 6;
            this.FList.OnCreateChild += new CreateChildEventHandler(this.CreateItemObj);
            // The count is read lazily by CheckRecordCount, not here.
            this.FCnt = -1;
            this.Refresh();
        }

        protected override object CreateItemObj(int AID)
        {
            return new DatabaseRecord(base.Storage, this.FDeviceID, this.FAdapterID, AID, this.FDBType, this.FParameters);
        }

        public override bool Refresh()
        {
            // Cleared first so that a failed enumeration leaves FParameters null, which
            // GetLastRecordByParamValue treats as having no parameters.
            this.FParameters = null;
            List<T2Int> ret;
            bool flag = base.Storage._Params_Enum(this.FDeviceID, this.FAdapterID, out ret);
            if (flag)
            {
                this.FParameters = new List<int>();
                foreach (T2Int param in ret)
                {
                    this.FParameters.Add(param.ID);
                }
            }
            return flag;
        }

        private DatabaseRecord GetRecord(int AID)
        {
            // The cast relies on FList holding only DatabaseRecord objects.
            DatabaseRecord record = (DatabaseRecord) this.FList.ItemByID(AID);
            if (record == null)
            {
                record = (DatabaseRecord) this.CreateItemObj(AID);
                this.FList.Add(record, AID);
            }
            return record;
        }

        internal bool CheckRecordCount()
        {
            bool flag;
            // When the storage's FWorkable flag is set, creation is always allowed; otherwise the
            // count must stay below 0x30. Example: at FCnt 47 one more record can be created,
            // which raises FCnt to 48 and blocks the next call. If RecordCount fails it gives -1,
            // which passes the check and is read again on the next call.
            if (base.Storage.FWorkable)
            {
                flag = true;
            }
            else
            {
                if (this.FCnt == -1)
                {
                    this.FCnt = this.RecordCount;
                }
                flag = this.FCnt < 0x30;
            }
            return flag;
        }

        public DatabaseRecord GetRecordByDate(DateTime aDateTime, bool aEqual)
        {
            int num;
            TRecordCompareType compareType;
            // aEqual selects the Equal comparison; otherwise EqualOrMore is passed to the storage
            // lookup.
            if (aEqual)
            {
                compareType = TRecordCompareType.Equal;
            }
            else
            {
                compareType = TRecordCompareType.EqualOrMore;
            }
            return (!base.Storage._Record_GetByDate(this.FAdapterID, this.FDBType, aDateTime, compareType, out num) ? null : this.GetRecord(num));
        }

        public DatabaseRecord GetFirstRecord()
        {
            int num;
            return (!base.Storage._Record_GetFirstID(this.FAdapterID, this.FDBType, out num) ? null : this.GetRecord(num));
        }

        public DatabaseRecord GetLastRecord()
        {
            int num;
            return (!base.Storage._Record_GetLastID(this.FAdapterID, this.FDBType, out num) ? null : this.GetRecord(num));
        }

        public DatabaseRecord GetLastRecordByParamValue(int ParamIndex, double Value)
        {
            // ParamIndex is a position in FParameters, not a parameter ID; it is turned into the
            // ID before the storage call.
            if ((this.FParameters == null) || (ParamIndex < 0) || (ParamIndex >= this.FParameters.Count))
            {
                return null;
            }
            int num;
            return !base.Storage._GetLastRecordByParamValue(this.FAdapterID, this.FParameters[ParamIndex], Value, out num) ? null : this.GetRecord(num);
        }

        public DatabaseRecord GetNextRecord(DatabaseRecord aRecord)
        {
            int num;
            // The lookup uses the given record's cached DateTime and its ID, and a null record
            // gives null.
            return ((aRecord == null) || !base.Storage._Record_GetByDateAndID(this.FAdapterID, this.FDBType, aRecord.DateTime, TRecordCompareType.EqualOrMore, aRecord.ID, out num) ? null : this.GetRecord(num));
        }

        public DatabaseRecord CreateRecord(DateTime aDateTime, int aStatus)
        {
            DatabaseRecord record = null;
            // CreateRecord passes -1 as the record ID argument, while CreateRecord2 passes the
            // caller's aRecordID.
            if (this.CheckRecordCount() && base.Storage._Record_Add(this.FAdapterID, this.FDBType, aDateTime, aStatus, -1, out int num))
            {
                this.FCnt++;
                record = this.GetRecord(num);
            }
            return record;
        }

        public DatabaseRecord CreateRecord2(DateTime aDateTime, int aStatus, int aRecordID)
        {
            DatabaseRecord record = null;
            if (this.CheckRecordCount() && base.Storage._Record_Add(this.FAdapterID, this.FDBType, aDateTime, aStatus, aRecordID, out int num))
            {
                this.FCnt++;
                record = this.GetRecord(num);
            }
            return record;
        }

        public DatabaseRecord GetPrevRecord(DatabaseRecord aRecord)
        {
            int num;
            // Uses the Less comparison on the record's time; unlike GetNextRecord, no record ID is
            // passed.
            return ((aRecord == null) || !base.Storage._Record_GetByDate(this.FAdapterID, this.FDBType, aRecord.DateTime, TRecordCompareType.Less, out num) ? null : this.GetRecord(num));
        }

        public int RecordCount
        {
            get
            {
                int num;
                // Gives -1 when the storage call fails.
                if (!base.Storage._Adapter_GetRecCnt(this.FDeviceID, this.FAdapterID, this.FDBType, out num))
                {
                    num = -1;
                }
                return num;
            }
        }
    }
}
