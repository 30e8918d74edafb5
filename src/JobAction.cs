/*
 * Wraps one action of a job, caching its device, name, enabled flag, type, order and data from
 * storage. The setters change only the cached fields, and Update sends all of them back in a
 * single call. Refresh replaces the fields with the stored values or, when the read fails, with
 * empty defaults.
 */
namespace MSSQLDrvDotNet
{
    public class JobAction : DataObject
    {
        internal int FJobID;
        internal int FDeviceID;
        internal int FAction_Type_ID;
        internal int FOrder;
        internal bool FEnabled;
        internal string FData;
        internal string FName;

        public JobAction(StorageNet AStorage, int AJobID, int AActionID) : base(AStorage, AActionID)
        {
            this.FJobID = AJobID;
            this.Refresh();
        }

        public override bool Refresh()
        {
            TDB_ActionInfo ret;
            bool flag = base.Storage._Action_GetInfo(base.FID, out ret);
            if (flag)
            {
                this.FDeviceID = ret.DeviceID;
                this.FName = ret.Name;
                this.FEnabled = ret.Enabled;
                this.FAction_Type_ID = ret.TypeID;
                this.FOrder = ret.Order;
                this.FData = ret.Data;
            }
            else
            {
                // On a failed read the device and type become -1 and the name and data become
                // empty; FOrder keeps its previous value.
                this.FDeviceID = -1;
                this.FName = "";
                this.FEnabled = false;
                this.FAction_Type_ID = -1;
                this.FData = "";
            }
            return flag;
        }

        public override bool Drop()
        {
            bool flag = base.Storage._Action_Delete(base.FID);
            // Reloads after the delete so that the cached fields match storage.
            this.Refresh();
            return flag;
        }

        public override bool Update()
        {
            // All cached fields are sent together, so changes made through the setters reach
            // storage only here.
            return base.Storage._Action_SetInfo(base.FID, this.FDeviceID, this.FName, this.FEnabled, this.FAction_Type_ID, this.FData, this.FOrder);
        }

        public string ActionData
        {
            get
            {
                return this.FData;
            }
            set
            {
                this.FData = value;
            }
        }

        /// <summary>
        /// ActionID exposes the action type ID, not the action's own ID, which is FID.
        /// </summary>
        public int ActionID
        {
            get
            {
                return this.FAction_Type_ID;
            }
            set
            {
                this.FAction_Type_ID = value;
            }
        }

        public int DeviceID
        {
            get
            {
                return this.FDeviceID;
            }
            set
            {
                this.FDeviceID = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.FEnabled;
            }
            set
            {
                this.FEnabled = value;
            }
        }

        public int Order
        {
            get
            {
                return this.FOrder;
            }
            set
            {
                this.FOrder = value;
            }
        }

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
    }
}
