/*
 * Lists all stored jobs by ID and builds Job objects for them. The create methods add a job to
 * storage and to FList together. CreateJobWithID fills the new job's settings from its arguments
 * instead of from a storage read.
 */
namespace MSSQLDrvDotNet
{
    using System;
    using System.Collections.Generic;

    public class Jobs : RootContainer
    {
        public Jobs(StorageNet AStorage) : base(AStorage)
        {
            this.Refresh();
        }

        protected override object CreateItemObj(int AID)
        {
            return new Job(base.Storage, AID);
        }

        public override bool Refresh()
        {
            List<int> ret;
            bool flag = base.Storage._Jobs_Enum(out ret);
            // Rebuilt from scratch on each call, with null entries keyed by job ID.
            this.FList.Clear();
            for (int i = 0; i < ret.Count; i++)
            {
                this.FList.Add(null, ret[i]);
            }
            return flag;
        }

        internal ReplSupportResult CreateJobWithID(int AJobID, string AJobName, bool AIsEnabled, int AStartMode, DateTime AStartTime, DateTime AOffsetTime, DateTime AMaxExecTime, string AJobOption)
        {
            ReplSupportResult result = ReplSupportResult.Failed;
            // The job is added to FList only if the storage insert succeeds; otherwise Failed is
            // returned and the list is left unchanged.
            if (base.Storage._AddJobWithID(AJobID, AJobName, AIsEnabled, AStartMode, AStartTime, AOffsetTime, AMaxExecTime, AJobOption))
            {
                // The Job constructor already refreshes from storage, and the fields are then
                // overwritten from the arguments; JobOptions keeps the value from that refresh.
                Job job = (Job) this.CreateItemObj(AJobID);
                job.FInfo.Name = AJobName;
                job.FInfo.Enabled = AIsEnabled;
                job.FInfo.StartMode = (JobStartMode) AStartMode;
                job.FInfo.StartTime = AStartTime;
                job.FInfo.OffsetTime = AOffsetTime;
                job.FInfo.MaxExecTime = AMaxExecTime;
                this.FList.Add(job, AJobID);
                result = ReplSupportResult.OK;
            }
            return result;
        }

        public Job ByID(int aID)
        {
            return this.FList.ItemByID(aID) as Job;
        }

        public Job ByIndex(int aIndex)
        {
            return this.FList.ItemByIdx(aIndex) as Job;
        }

        public int Count
        {
            get
            {
                return this.FList.Count;
            }
        }

        public Job CreateJob()
        {
            Job job = null;
            if (base.Storage._Job_Add(out int newID))
            {
                job = (Job) this.CreateItemObj(newID);
                this.FList.Add(job, newID);
            }
            return job;
        }
    }
}
