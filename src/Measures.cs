/*
 * Lists the measures of one parameter and keeps that Parameter so each Measure can read and change
 * the default measure. Refresh fills FList with null entries, each carrying an ID and an
 * identifier. CreateMeasureByID either wraps an existing ID or, for -1, first asks storage for a
 * new measure.
 */
namespace MSSQLDrvDotNet
{
    using System.Collections.Generic;

    public class Measures : RootContainer
    {
        protected int FParamID;
        internal Parameter FParam;

        public Measures(StorageNet AStorage, int AParamID, Parameter aParam) : base(AStorage)
        {
            this.FParamID = AParamID;
            this.FParam = aParam;
            this.Refresh();
        }

        protected override object CreateItemObj(int AID)
        {
            return new Measure(base.Storage, this.FParamID, AID, this);
        }

        public override bool Refresh()
        {
            // Cleared before the call, so a failed enumeration leaves the list empty.
            this.FList.Clear();
            List<T2Int> ret;
            bool flag = base.Storage._Measures_Enum(this.FParamID, out ret);
            if (flag)
            {
                for (int i = 0; i < ret.Count; i++)
                {
                    this.FList.Add(null, ret[i].ID, ret[i].Identifier);
                }
            }
            return flag;
        }

        public Measure ByID(int aID)
        {
            return this.FList.ItemByID(aID) as Measure;
        }

        public Measure ByIndex(int aIndex)
        {
            return this.FList.ItemByIdx(aIndex) as Measure;
        }

        public int Count
        {
            get
            {
                return this.FList.Count;
            }
        }

        public Measure CreateMeasure()
        {
            return this.CreateMeasureByID(-1);
        }

        public Measure CreateMeasureByID(int aID)
        {
            Measure measure = null;
            // A non-negative ID is only wrapped and listed, not inserted into storage. For
            // example, ID 12 adds a Measure for 12, while -1 creates a new one through
            // _Measure_Add.
            if (aID > -1)
            {
                measure = (Measure) this.CreateItemObj(aID);
                // Added with identifier -1, unlike Refresh entries, which carry the stored
                // identifier.
                this.FList.Add(measure, aID, -1);
            }
            else if (base.Storage._Measure_Add(this.FParamID, aID, out int newID))
            {
                measure = (Measure) this.CreateItemObj(newID);
                this.FList.Add(measure, newID, -1);
            }
            return measure;
        }
    }
}
