/*
 * Wraps one measure of a parameter. Refresh loads the name, coefficient, multiplier flag, type and
 * number from storage, and the setters change only these cached fields until Update is called.
 * Update inserts the measure when its ID is -1 and stores the new ID in FID; otherwise it rewrites
 * the existing measure. Whether this is the default measure is not stored on the measure itself.
 * It is held in the owning parameter's FMeasureID, which is reached through the Measures list.
 */
namespace MSSQLDrvDotNet
{
    public class Measure : DataObject
    {
        private int FParamID;
        private int FMeasureType;
        private int FMeasureNum;
        private double FKoeff;
        private bool FIsMultiplier;
        private string FName;
        private Measures FMeasures;

        public override string Name
        {
            get
            {
                return this.FName;
            }
            set
            {
                this.FName = value;
            }
        }

        public override bool Drop()
        {
            // Reloads after the delete so that the cached fields match storage.
            bool flag = base.Storage._Measure_Delete(this.FParamID, base.FID);
            this.Refresh();
            return flag;
        }

        public override bool Update()
        {
            // An ID of -1 marks a measure not yet in storage. _Measure_Add2 writes the assigned ID
            // into FID, so the next Update rewrites the measure instead of inserting it again.
            if (base.FID == -1)
            {
                return base.Storage._Measure_Add2(this.FParamID, this.FMeasureType, this.FMeasureNum, this.FName, this.FKoeff, this.FIsMultiplier, this.IsDefault, out base.FID);
            }
            return base.Storage._Measure_SetInfo(this.FParamID, this.FMeasureType, this.FMeasureNum, this.FName, this.FKoeff, this.FIsMultiplier, this.IsDefault, base.FID);
        }

        public Measure(StorageNet AStorage, int AParamID, int AMeasureID, Measures AMeasures) : base(AStorage, AMeasureID)
        {
            this.FParamID = AParamID;
            // Refresh below overwrites both values whether or not it succeeds.
            this.FMeasureType = -1;
            this.FMeasureNum = -1;
            this.FMeasures = AMeasures;
            this.Refresh();
        }

        public override bool Refresh()
        {
            TDB_MeasureRec2 ret;
            bool flag = base.Storage._Measure_GetInfo(this.FParamID, base.FID, out ret);
            if (flag)
            {
                this.FName = ret.Name;
                this.FKoeff = ret.Koeff;
                this.FIsMultiplier = ret.IsMultiplier;
                this.FMeasureType = ret.MeasureType;
                this.FMeasureNum = ret.MeasureNum;
            }
            else
            {
                // Failure defaults: an empty name, coefficient 1.0 with the multiplier flag set,
                // type 0 and number -1.
                this.FName = "";
                this.FKoeff = 1.0;
                this.FIsMultiplier = true;
                this.FMeasureType = 0;
                this.FMeasureNum = -1;
            }
            return flag;
        }

        public bool IsDefault
        {
            get
            {
                // True only when the parameter is known and its FMeasureID equals this measure's
                // ID.
                return ((this.FMeasures.FParam != null) && (this.FMeasures.FParam.FMeasureID == base.FID));
            }
            set
            {
                // Only a type-0 measure can change the default; for other types the setter does
                // nothing. Setting true points the parameter at this ID. Setting false clears it
                // to -1, but only if this measure was the default. Each change is written at once
                // through Parameter.Update.
                if (this.FMeasureType == 0)
                {
                    if (this.FMeasures.FParam != null)
                    {
                        if (value)
                        {
                            if (this.FMeasures.FParam.FMeasureID != base.FID)
                            {
                                this.FMeasures.FParam.FMeasureID = base.FID;
                                this.FMeasures.FParam.Update();
                            }
                        }
                        else if (this.FMeasures.FParam.FMeasureID == base.FID)
                        {
                            this.FMeasures.FParam.FMeasureID = -1;
                            this.FMeasures.FParam.Update();
                        }
                    }
                }
            }
        }

        public bool IsMultiplier
        {
            get
            {
                return this.FIsMultiplier;
            }
            set
            {
                this.FIsMultiplier = value;
            }
        }

        public double Koeff
        {
            get
            {
                return this.FKoeff;
            }
            set
            {
                this.FKoeff = value;
            }
        }
    }
}
