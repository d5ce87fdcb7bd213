/*
 * Routes each download-job operation either to abstract background-service hooks that subclasses
 * implement or, when that service is unavailable, to an HTTPDirectDownloadImplSpecific instance,
 * while keeping a local map from job ID to job object. StartUp must run before anything else: it
 * sets the directory, owner and map, tries InitializeBITS, and falls back to direct downloads if
 * that throws or the service was not active. On that fallback it reloads persisted jobs into the
 * map. Most public operations look the job up by ID, forward the call to the active path, then
 * mirror the new status, priority or timeout on the local job object.
 */
using System;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Util;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer
{
    public abstract class AbstractHTTPDownloadManager : IDownloadJobManager
    {
        /// <summary>
        /// Subfolder under the download directory that holds the temporary files of direct-download
        /// jobs.
        /// </summary>
        protected const string DOWNLOAD_LOCATION = "Transfer";
        private static SpcfLogger sLogger = SpcfLogManager.GetLogger(typeof(AbstractHTTPDownloadManager));

        /// <summary>
        /// Keyed by the ID assigned in AddJob or by the ID of jobs reloaded in StartUp; null until
        /// StartUp runs, so calls made earlier fail on lookup.
        /// </summary>
        protected SpcfHashMap<string, DownloadJobImpl> mDownloadJobs;
        /// <summary>
        /// Created in StartUp only when the service is not active and otherwise left null, which is
        /// why most methods null-check it before use.
        /// </summary>
        protected HTTPDirectDownloadImplSpecific mDirectDownloadImpl;
        /// <summary>
        /// Selects between the BITS hooks and the direct path in every operation; StartUp forces it
        /// to false if InitializeBITS throws.
        /// </summary>
        protected bool mIsServiceActive;
        protected String mDownloadDirectory;
        protected String mOwner;

        protected abstract void InitializeBITS();

        protected abstract void AddBITSJob(DownloadJobImpl job);

        protected abstract void UpdateBITSPriority(String jobID, DownloadPriorityEnum priority);

        protected abstract void UpdateBITSJobTimeout(String jobID, int newTimeout);

        protected abstract void SyncBITSJob(DownloadJobImpl job);

        protected abstract void SuspendBITSJob(string jobID);

        protected abstract void CancelBITSJob(String jobID);

        protected abstract void ResumeBITSJob(String jobID);

        protected abstract void FinalizeBITSJob(String jobID);

        public AbstractHTTPDownloadManager()
        {
        }

        /// <summary>
        /// Only the direct-download path is torn down here; nothing is called for the
        /// background-service path.
        /// </summary>
        public virtual void DeInitialize()
        {
            if (mDirectDownloadImpl != null)
            {
                mDirectDownloadImpl.DeInitialize();
            }
        }

        public virtual void AddJob(DownloadJobImpl job)
        {
            // Owner, status and ID set by the caller are overwritten, so every added job starts
            // SUSPENDED with a freshly generated ID.
            job.Owner = mOwner;
            job.Status = DownloadJobStateEnum.SUSPENDED;

            job.ID = StringUtil.GenerateInternalId();

            if (mIsServiceActive)
            {
                AddBITSJob(job);
            }
            else
            {
                // Direct downloads accept only FOREGROUND jobs; the throw happens before file
                // names are assigned or the job is stored in the map.
                if (job.Priority != DownloadPriorityEnum.FOREGROUND)
                {
                    throw new Externalapi.Exception.InvalidDownloadPriorityException("Download Service unavailable: only Foreground priority jobs can be added", job.Priority, null);
                }

                for (int fileIndex = 0; fileIndex < job.Files.Size; fileIndex++)
                {
                    // Each file gets its own generated name, for example download directory D with
                    // separator / gives D/Transfer/<new id>.
                    String filename = mDownloadDirectory + SpcfSystem.FileSeparator + DOWNLOAD_LOCATION + SpcfSystem.FileSeparator + StringUtil.GenerateInternalId();
                    job.Files.GetItem(fileIndex).TemporaryName = filename;
                }

                // Relies on StartUp having created mDirectDownloadImpl, which it does whenever the
                // service is inactive.
                mDirectDownloadImpl.AddJob(job);
            }

            // Reached only if the backend accepted the job, so a throw from AddBITSJob or the
            // direct AddJob leaves the job untracked.
            mDownloadJobs.Add(job.ID, job);
        }

        public virtual void UpdateJobTimeout(String jobID, int newTimeout)
        {
            // Unlike the other operations, the backend is updated even when the ID is not in the
            // map; only the local timeout write is skipped for unknown IDs.
            DownloadJobImpl job = mDownloadJobs.GetItem(jobID);

            if (mIsServiceActive)
            {
                UpdateBITSJobTimeout(jobID, newTimeout);
            }
            else if (mDirectDownloadImpl != null)
            {
                mDirectDownloadImpl.UpdateJobTimeout(jobID, newTimeout);
            }

            if (job != null)
            {
                job.NoProgressTimeout = newTimeout;
            }
        }

        public virtual void UpdatePriority(String jobID, DownloadPriorityEnum priority)
        {
            DownloadJobImpl job = mDownloadJobs.GetItem(jobID);
            if (job != null)
            {
                if (mIsServiceActive)
                {
                    UpdateBITSPriority(jobID, priority);
                }
                else if (mDirectDownloadImpl != null)
                {
                    // The throw comes before the direct impl or the local job is touched, so the
                    // job keeps its old priority.
                    if (priority != DownloadPriorityEnum.FOREGROUND)
                    {
                        throw new Externalapi.Exception.InvalidDownloadPriorityException("Cannot change priority to non-Foreground value when download service is not available - all jobs are Foreground.", priority, null);
                    }

                    mDirectDownloadImpl.UpdatePriority(jobID, priority);
                }
                job.Priority = priority;
            }
        }

        public virtual DownloadJobImpl GetJobByID(String jobID)
        {
            DownloadJobImpl job = mDownloadJobs.GetItem(jobID);

            // Only the background-service path refreshes the job's state before it is returned;
            // direct-path jobs are returned as held in the map.
            if (mIsServiceActive && job != null)
            {
                // sync our current progress with BITS's job state before returning.
                SyncBITSJob(job);
            }

            return job;
        }

        public virtual void SuspendJob(String jobID)
        {
            DownloadJobImpl job = mDownloadJobs.GetItem(jobID);
            if (job != null)
            {
                if (mIsServiceActive)
                {
                    SuspendBITSJob(jobID);
                }
                else if (mDirectDownloadImpl != null)
                {
                    mDirectDownloadImpl.SuspendJob(jobID);
                }
                // The status is set locally without checking what the backend reports.
                job.Status = DownloadJobStateEnum.SUSPENDED;
            }
        }

        public virtual void CancelJob(String jobID)
        {
            DownloadJobImpl job = mDownloadJobs.GetItem(jobID);
            if (job != null)
            {
                if (mIsServiceActive)
                {
                    CancelBITSJob(jobID);
                }
                else
                {
                    if (mDirectDownloadImpl != null)
                    {
                        mDirectDownloadImpl.CancelJob(jobID);
                    }

                    if (job != null)
                    {
                        // Only the direct path disposes the job object; the service path leaves it
                        // undisposed here.
                        job.Dispose();
                    }
                }

                // The job is removed from the map first, but a caller still holding the reference
                // sees CANCELLED.
                mDownloadJobs.Remove(jobID);
                job.Status = DownloadJobStateEnum.CANCELLED;
            }
        }

        public virtual void ResumeJob(String jobID)
        {
            DownloadJobImpl job = mDownloadJobs.GetItem(jobID);
            if (job != null)
            {
                if (mIsServiceActive)
                {
                    ResumeBITSJob(jobID);
                }
                else if (mDirectDownloadImpl != null)
                {
                    mDirectDownloadImpl.ResumeJob(jobID);
                }
                job.Status = DownloadJobStateEnum.TRANSFERRING;
            }
        }

        public virtual void FinalizeJob(String jobID)
        {
            DownloadJobImpl job = mDownloadJobs.GetItem(jobID);
            if (job != null)
            {
                // A job that is not completed is left in the map unchanged, and no error is
                // raised.
                if (job.IsCompleted())
                {
                    if (mIsServiceActive)
                    {
                        FinalizeBITSJob(jobID);
                    }
                    else
                    {
                        if (mDirectDownloadImpl != null)
                        {
                            mDirectDownloadImpl.FinalizeJob(jobID);
                        }

                        // The job's own FinalizeJob runs only on the direct path.
                        job.FinalizeJob();
                    }

                    mDownloadJobs.Remove(jobID);
                }
            }
        }

        /// <summary>
        /// Must be called before any other member, since it creates mDownloadJobs and decides which
        /// path all later calls take.
        /// </summary>
        protected virtual void StartUp(String downloadDirectory, String owner, PersistenceManager pMan, bool isServiceActive)
        {
            this.mDownloadDirectory = downloadDirectory;
            this.mOwner = owner;
            mDownloadJobs = SpcfFactory.Instance.CreateHashMap<string, DownloadJobImpl>();
            mIsServiceActive = isServiceActive;

            try
            {
                InitializeBITS();
            }
            catch (Exception e)
            {
                sLogger.Debug("Exception trying to initialize Background Download Service - disallowing background downloads: " + e.Message);
                // Startup continues on the direct-download path instead of failing.
                mIsServiceActive = false;
            }

            if (!mIsServiceActive)
            {
                mDirectDownloadImpl = new HTTPDirectDownloadImplSpecific(pMan);

                // load any existing download jobs.
                try
                {
                    // A PersistenceRetrievalException is logged and startup continues with
                    // whatever the direct impl's Jobs list holds; other exceptions propagate to
                    // the caller.
                    mDirectDownloadImpl.LoadDownloadJobs();
                }
                catch (Core.Persistence.PersistenceRetrievalException e)
                {
                    sLogger.Debug("Persistence Exception loading existing download jobs: " + e.Message);
                }

                SpcfArrayList<Object> jobs = mDirectDownloadImpl.Jobs;
                for (int i = 0; i < jobs.Size; i++)
                {
                    DownloadJobImpl job = (DownloadJobImpl)jobs.GetItem(i);
                    mDownloadJobs.Add(job.ID, job);
                }
            }
        }

        public virtual bool IsServiceActive
        {
            get
            {
                return mIsServiceActive;
            }
        }

        public virtual SpcfArrayList<Object> Jobs
        {
            get
            {
                // Each call builds a new list, so adding to or removing from it does not change
                // the map, although the job objects themselves are shared.
                SpcfArrayList<Object> jobs = SpcfFactory.Instance.CreateArrayList<Object>();
                foreach (DownloadJobImpl job in mDownloadJobs.ValueList)
                {
                    jobs.Add(job);
                }
                return jobs;
            }
        }
    }
}
