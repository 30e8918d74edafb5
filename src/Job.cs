/*
 * Wraps one stored job. Refresh loads the job's settings into the FInfo struct, and the property
 * setters change only that cached copy. Nothing reaches storage until Update writes all of FInfo
 * back under the job's ID. A failed load resets FInfo to empty defaults. The Actions list is built
 * on first access, and after that it is refreshed whenever the job is.
 */
namespace MSSQLDrvDotNet
{
    using System;

    public class Job : DataObject
    {
        /// <summary>
        /// Cached job settings, internal so that Jobs.CreateJobWithID can fill them directly after
        /// the insert.
        /// </summary>
        internal TDB_JobInfo FInfo;
        internal JobActions FActions;

        public override string Name
        {
            get
            {
                return this.FInfo.Name;
            }
            set
            {
                this.FInfo.Name = value;
            }
        }

        public Job(StorageNet AStorage, int AID) : base(AStorage, AID)
        {
            this.Refresh();
        }

        public override bool Refresh()
        {
            bool flag = base.Storage._Job_GetInfo(base.FID, out this.FInfo);
            if (!flag)
            {
                // On failure the name, flag, start mode and times are reset; JobOptions is not
                // touched here.
                this.FInfo.Name = "";
                this.FInfo.Enabled = false;
                this.FInfo.StartMode = JobStartMode.Immediate;
                this.FInfo.StartTime = new DateTime();
                this.FInfo.OffsetTime = new DateTime();
                this.FInfo.MaxExecTime = new DateTime();
            }
            // Actions are refreshed only if they were already built.
            if (this.FActions != null)
            {
                this.FActions.Refresh();
            }
            return flag;
        }

        public override bool Drop()
        {
            bool flag = base.Storage._Job_Delete(base.FID);
            // Reloads after the delete so that the cached settings match storage.
            this.Refresh();
            return flag;
        }

        public override bool Update()
        {
            // Changes made through the setters since the last Refresh exist only in FInfo until
            // this call succeeds.
            return base.Storage._Job_SetInfo(base.FID, this.Name, this.FInfo.Enabled, this.FInfo.StartMode, this.FInfo.StartTime, this.FInfo.OffsetTime, this.FInfo.MaxExecTime, this.FInfo.JobOptions);
        }

        /// <summary>
        /// Virtual so a subclass can return its own JobActions; the Actions getter casts the
        /// result.
        /// </summary>
        protected virtual object CreateJobActions()
        {
            return new JobActions(base.Storage, this);
        }

        public JobActions Actions
        {
            get
            {
                if (this.FActions == null)
                {
                    this.FActions = (JobActions) this.CreateJobActions();
                }
                return this.FActions;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.FInfo.Enabled;
            }
            set
            {
                this.FInfo.Enabled = value;
            }
        }

        public DateTime MaxExecuteTime
        {
            get
            {
                return this.FInfo.MaxExecTime;
            }
            set
            {
                this.FInfo.MaxExecTime = value;
            }
        }

        public DateTime OffsetTime
        {
            get
            {
                return this.FInfo.OffsetTime;
            }
            set
            {
                this.FInfo.OffsetTime = value;
            }
        }

        public JobStartMode StartMode
        {
            get
            {
                return this.FInfo.StartMode;
            }
            set
            {
                this.FInfo.StartMode = value;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return this.FInfo.StartTime;
            }
            set
            {
                this.FInfo.StartTime = value;
            }
        }

        public string Options
        {
            get
            {
                return this.FInfo.JobOptions;
            }
            set
            {
                this.FInfo.JobOptions = value;
            }
        }
    }
}
