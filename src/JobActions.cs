/*
 * Lists the actions of one job. Refresh fills FList with action IDs and null entries, while the
 * create methods add a storage row and a built JobAction together. ByID and ByIndex cast whatever
 * FList returns with as, so anything that isn't a JobAction gives null.
 */
namespace MSSQLDrvDotNet
{
    using System.Collections.Generic;

    public class JobActions : RootContainer
    {
        protected int FJobID;

        public JobActions(StorageNet AStorage, Job AJob) : base(AStorage)
        {
            // Only the job's ID is kept, not the Job object.
            this.FJobID = AJob.ID;
            this.Refresh();
        }

        protected override object CreateItemObj(int AID)
        {
            return new JobAction(base.Storage, this.FJobID, AID);
        }

        public override bool Refresh()
        {
            List<int> ret;
            bool flag = base.Storage._Actions_Enum(this.FJobID, out ret);
            // The list is cleared before the result is checked, so a failed enumeration leaves it
            // empty.
            this.FList.Clear();
            if (flag)
            {
                for (int i = 0; i < ret.Count; i++)
                {
                    this.FList.Add(null, ret[i]);
                }
            }
            return flag;
        }

        internal ReplSupportResult CreateActionWithID(int aID_Action, int aID_Job, int aID_Device, string aActionName, int aActionType, bool aIsEnabled, string aActionData, int aActionOrder)
        {
            ReplSupportResult result = ReplSupportResult.Failed;
            // An order of -1 becomes the current action count; for example, with three actions
            // listed the new action gets order 3.
            if (aActionOrder == -1)
            {
                aActionOrder = this.FList.Count;
            }
            if (base.Storage._AddActionWithID(aID_Action, aID_Job, aID_Device, aActionName, aActionType, aIsEnabled, aActionData, aActionOrder))
            {
                // The JobAction constructor refreshes from storage, and the fields are then set
                // from the arguments just written. The name is the exception: it keeps the value
                // from that refresh.
                JobAction action = (JobAction) this.CreateItemObj(aID_Action);
                action.FJobID = aID_Job;
                action.FDeviceID = aID_Device;
                action.FAction_Type_ID = aActionType;
                action.FEnabled = aIsEnabled;
                action.FData = aActionData;
                action.FOrder = aActionOrder;
                this.FList.Add(action, aID_Action);
                result = ReplSupportResult.OK;
            }
            return result;
        }

        public JobAction ByID(int aID)
        {
            return this.FList.ItemByID(aID) as JobAction;
        }

        public JobAction ByIndex(int aIndex)
        {
            return this.FList.ItemByIdx(aIndex) as JobAction;
        }

        public int Count
        {
            get
            {
                return this.FList.Count;
            }
        }

        public JobAction CreateAction()
        {
            JobAction action = null;
            // The storage supplies the new ID; on failure nothing is added and null is returned.
            if (base.Storage._Action_Add(this.FJobID, out int newID))
            {
                action = (JobAction) this.CreateItemObj(newID);
                this.FList.Add(action, newID);
            }
            return action;
        }
    }
}
