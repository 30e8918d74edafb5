/*
 * Holds the parameter values of one record as a list of TDatabaseValueExt entries, one per
 * parameter ID given at construction and in that order. Refresh first clears every entry to Exists
 * = false with zero values, then fills in the entries whose IDs the storage returns. IDs the
 * storage returns that aren't in the list are ignored. SetParamValue writes to storage and then
 * replaces the matching entry, so the list follows each successful write. FDBType 0 addresses
 * values by record ID and any other value addresses them by adapter ID.
 */
namespace MSSQLDrvDotNet
{
    using System;
    using System.Collections.Generic;

    public class DatabaseValues
    {
        private StorageNet FStorage;
        private List<TDatabaseValueExt> FValues;
        private int FDeviceID;
        private int FAdapterID;
        private int FRecordID;
        private int FDBType;

        public DatabaseValues(StorageNet AStorage, int ADeviceID, int AAdapterID, int ARecordID, int ADBType, List<int> AParams)
        {
            this.FStorage = AStorage;
            this.FDeviceID = ADeviceID;
            this.FAdapterID = AAdapterID;
            this.FRecordID = ARecordID;
            this.FDBType = ADBType;
            this.FValues = new List<TDatabaseValueExt>();
            foreach (int paramID in AParams)
            {
                // Each entry starts with only its ID set; the Refresh call at the end of the
                // constructor fills in the rest.
                TDatabaseValueExt item = default(TDatabaseValueExt);
                item.ID = paramID;
                this.FValues.Add(item);
            }
            this.Refresh();
        }

        /// <summary>
        /// Returns the position of the first entry with the given ID, or -1 when none matches; with
        /// duplicate IDs only the first entry is ever found or updated.
        /// </summary>
        private int GetIdx(int AID)
        {
            int idx;
            try
            {
                idx = this.FValues.FindIndex(dv => dv.ID == AID);
            }
            catch
            {
                idx = -1;
            }
            return idx;
        }

        /// <summary>
        /// An unknown ID gives TDatabaseValueExt.EmptyValue rather than an error.
        /// </summary>
        public TDatabaseValueExt ByID(int aID)
        {
            int idx = this.GetIdx(aID);
            if (idx != -1)
            {
                return this.FValues[idx];
            }
            return TDatabaseValueExt.EmptyValue;
        }

        public TDatabaseValueExt ByIndex(int aIndex)
        {
            // Out-of-range indexes, negatives included, give EmptyValue instead of throwing.
            if ((aIndex >= 0) && (aIndex < this.FValues.Count))
            {
                return this.FValues[aIndex];
            }
            return TDatabaseValueExt.EmptyValue;
        }

        public int Count
        {
            get
            {
                return this.FValues.Count;
            }
        }

        public bool SetParamValue(int aID_PARAMETER, double aParamValue, double aMeasureValue)
        {
            int idx = this.GetIdx(aID_PARAMETER);
            // The ID must be one of the parameters given at construction; otherwise nothing is
            // written and false is returned.
            bool flag = idx >= 0;
            if (flag)
            {
                flag = (this.FDBType == 0) ? this.FStorage._Record_SetParamValue(this.FRecordID, aID_PARAMETER, aParamValue, aMeasureValue) : this.FStorage._Cur_Record_SetParamValue(this.FAdapterID, aID_PARAMETER, aParamValue, aMeasureValue);
                if (flag)
                {
                    // A whole new entry is built because an element of a value-type list can't be
                    // edited in place through the indexer; Exists becomes true after the
                    // successful write.
                    TDatabaseValueExt ext = default(TDatabaseValueExt);
                    ext.ID = this.FValues[idx].ID;
                    ext.Value = aParamValue;
                    ext.MeasureValue = aMeasureValue;
                    ext.Exists = true;
                    this.FValues[idx] = ext;
                }
            }
            return flag;
        }

        public StorageNet DataStorage
        {
            get
            {
                return this.FStorage;
            }
        }

        public bool Refresh()
        {
            bool flag;
            List<TDatabaseValueExt> ret;
            // Reset pass: after it, a parameter that the storage no longer reports reads as Exists
            // = false with values of 0, instead of keeping its old value.
            for (int i = 0; i < this.FValues.Count; i++)
            {
                TDatabaseValueExt ext = default(TDatabaseValueExt);
                ext.ID = this.FValues[i].ID;
                ext.Value = 0.0;
                ext.MeasureValue = 0.0;
                ext.Exists = false;
                this.FValues[i] = ext;
            }
            if (this.FDBType == 0)
            {
                flag = this.FStorage._Record_GetValues(this.FRecordID, out ret);
            }
            else
            {
                flag = this.FStorage._Cur_Record_GetValues(this.FAdapterID, out ret);
            }
            // Example: the list has entries for IDs 5 and 7, and the storage returns only ID 7
            // with value 2.5. Afterwards entry 5 has Exists = false, and entry 7 has Exists = true
            // and Value 2.5.
            if (flag)
            {
                for (int j = 0; j < ret.Count; j++)
                {
                    int idx = this.GetIdx(ret[j].ID);
                    if (idx != -1)
                    {
                        TDatabaseValueExt ext2 = default(TDatabaseValueExt);
                        ext2.Exists = true;
                        ext2.Value = ret[j].Value;
                        ext2.MeasureValue = ret[j].MeasureValue;
                        ext2.ID = ret[j].ID;
                        this.FValues[idx] = ext2;
                    }
                }
            }
            // If the read fails, every entry stays cleared and false is returned.
            return flag;
        }
    }
}
