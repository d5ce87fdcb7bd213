using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BackgroundCopyManager;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Io;
using Intuit.Spc.Foundations.Portability.Threading;
using Intuit.Spc.Foundations.Primary.Logging;
using Int = Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Impl = Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using PM = Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using System.ServiceProcess;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer
{
    /// <summary>
    /// A Specific implementation of HTTPDownloadManagerSpecific.
    /// </summary>
    public class HTTPDownloadManagerSpecific : AbstractHTTPDownloadManager, IDownloadJobManager, IBackgroundCopyCallback
    {

        #region constants

        /// <summary>
        /// Hands transfers to BITS and learns of progress through the IBackgroundCopyCallback
        /// methods below. Each job is tagged in BITS with the description owner#id, so LoadBITSJobs
        /// can find and adopt it again later.
        /// </summary>
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(HTTPDownloadManagerSpecific));

        /// <summary>
        /// Every BITS call below clears mBitsFailures on success and increments it on an unexpected
        /// exception. Three failures in a row set mIsServiceActive to false. DownloadExceptions
        /// pass through without being counted.
        /// </summary>
        private const int MAX_BITS_FAILURES = 3;

        /// <summary>
        /// Specifies to receive job transferred notifications
        /// </summary>
        private const uint BG_NOTIFY_JOB_TRANSFERRED = 1;

        /// <summary>
        /// Specifies to receive error notifications
        /// </summary>
        private const uint BG_NOTIFY_JOB_ERROR = 2;

        /// <summary>
        /// Specifies to receive modification notifications
        /// </summary>
        private const uint BG_NOTIFY_JOB_MODIFICATION = 0x8;

        /// <summary>
        /// Will be BG_NOTIFY_JOB_TRANSFERRED | BG_NOTIFY_JOB_ERROR | BG_NOTIFY_JOB_MODIFICATION
        /// </summary>
        private const uint BG_NOTIFY_FLAGS = BG_NOTIFY_JOB_TRANSFERRED | BG_NOTIFY_JOB_ERROR | BG_NOTIFY_JOB_MODIFICATION;

        /// <summary>
        /// Used on a file's total bytes field when the field is unknown.
        /// </summary>
        private const ulong BG_SIZE_UNKNOWN = Int64.MaxValue;

        /// <summary>
        /// Is placed between owner and id in the BITS description.
        /// </summary>
        private const string OWNER_DELIMITER = "#";

        /// <summary>
        /// The default maximum number of attempts when adding a job to BITS.
        /// </summary>
        public static int ADD_JOB_MAX_RETRY = 9;

        /// <summary>
        /// The default interval in milliseconds between attempts that involve polling BITS.
        /// </summary>
        public static int ADD_JOB_RETRY_INTERVAL_MS = 5000;

        #endregion


        #region fields

        /// <summary>
        /// The BITS manager.
        /// </summary>
        private IBackgroundCopyManager mBGManager;

        /// <summary>
        /// A collection of bits jobs.  Keys are the OIP generated job ids.
        /// </summary>
        private SpcfHashMap<string, IBackgroundCopyJob> mBGJobs;

        /// <summary>
        /// Key=BITS job id hashcode, value=OIP job id.
        /// </summary>
        private SpcfHashMap<int, string> mIdMap;

        /// <summary>
        /// Increments upon each communications-oriented BITS or BITS service exception.
        /// Set back to zero upon a successful BITS or BITS service operation.
        /// If at max, we set the mIsServiceActive flag to false.
        /// Note that this includes user-oriented BITS errors that are caused by content-server issues.
        /// The purpose of this is to detect and recover if the BITS service is deleted from the end-user PC.
        /// </summary>
        private int mBitsFailures;

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="downloadDirectory">The root directory for downloading.</param>
        /// <param name="owner">The logical owner for the manager.</param>
        /// <param name="pMan">The persistence manager for initalization.</param>
        /// <param name="isServiceActive">Flag do dermine if the BITS service is running.</param>
        public HTTPDownloadManagerSpecific(string downloadDirectory, string owner, PM.PersistenceManager pMan, bool isServiceActive)
        {
            StartUp(downloadDirectory, owner, pMan, isServiceActive);
        }
        
        /// <summary>
        /// Default constructor (assumes BITS service running).
        /// </summary>
        /// <param name="downloadDirectory">The root directory for downloading.</param>
        /// <param name="owner">The logical owner for the manager.</param>
        /// <param name="pMan">The persistence manager for initalization.</param>
        public HTTPDownloadManagerSpecific(string downloadDirectory, string owner, PM.PersistenceManager pMan) : this(downloadDirectory, owner, pMan, true)
        {
        }

        #endregion


        #region AbstractHTTPDownloadManager implementation

        /// <summary>
        /// Initialize the BITS components.
        /// </summary>
        protected override void InitializeBITS()
        {
            // The counter is reset before LoadBITSJobs, so a failing load starts counting from
            // zero.
            mBGManager = new BackgroundCopyManager.BackgroundCopyManagerClass();
            mBGJobs = SpcfFactory.Instance.CreateHashMap<string, IBackgroundCopyJob>();
            mIdMap = SpcfFactory.Instance.CreateHashMap<int, string>();
            mBitsFailures = 0;
            LoadBITSJobs(mOwner);
        }

        #region BITS methods

        #region update methods

        /// <summary>
        /// Updates priority in BITS.
        /// </summary>
        /// <param name="jobID">The OIP job ID</param>
        /// <param name="priority">The new priority</param>
        protected override void UpdateBITSPriority(string jobID, Int.Transfer.DownloadPriorityEnum priority)
        {
            try
            {
                // An unknown jobID is ignored here without reloading the cache, unlike in
                // UpdateBITSJobTimeout. Any priority other than the three listed maps to LOW.
                IBackgroundCopyJob bitsJob = mBGJobs.GetItem(jobID);

                if (bitsJob != null)
                {
                    if (priority == Int.Transfer.DownloadPriorityEnum.FOREGROUND)
                        bitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_FOREGROUND);
                    else if (priority == Int.Transfer.DownloadPriorityEnum.HIGH)
                        bitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_HIGH);
                    else if (priority == Int.Transfer.DownloadPriorityEnum.NORMAL)
                        bitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_NORMAL);
                    else
                        bitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_LOW);
                }

                mBitsFailures = 0;
            }
            catch (Int.Exception.DownloadException f)
            {
                throw f;
            }
            catch (Exception e)
            {
                logger.Error("Exception updating BITS job priority (ID=" + jobID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error updating job priority within BITS.", e);
            }
        }

        /// <summary>
        /// Updates timeout in BITS.
        /// </summary>
        /// <param name="jobID">The OIP job ID</param>
        /// <param name="newTimeout">The new timeout</param>
        protected override void UpdateBITSJobTimeout(string jobID, int newTimeout)
        {
            try
            {
                IBackgroundCopyJob bitsJob = mBGJobs.GetItem(jobID);

                if (bitsJob == null)
                {
                    // The BITS cache can get out of sync with the actual state of BITS in the service
                    // if jobs were added or modified when the service is not available, 
                    // or very rarely, they were modified outside of the API's control.
                    // To recover from this situtation, we reload the cache if we don't match.
                    LoadBITSJobs( mOwner );
                    bitsJob = mBGJobs.GetItem(jobID);

                    // Throw an exception if our cache still doesn't have an association to our known bits job
                    if (bitsJob == null)
                    {
                        string message = "Unable to find BITS job " + jobID + " in BITS.";
                        throw new Int.Exception.InternalDataException(message);
                    }
                    else
                    {
                        logger.Info("BITS job cache was oos with service for JobId " + jobID + ". Recovered.");
                    }
                }

                // BITS takes this timeout in seconds. The int is cast to uint, so a negative value
                // wraps around; for example, -1 becomes 4294967295.
                bitsJob.SetNoProgressTimeout( (uint)newTimeout );
                mBitsFailures = 0;
            }
            catch (Int.Exception.DownloadException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                logger.Debug("Exception updating BITS job Timeout (ID=" + jobID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error updating job priority within BITS.", e);
            }
        }

        /// <summary>
        /// Synchronizes an OIP job with its BITS counterpart.
        /// </summary>
        /// <param name="job">The OIP job to be updated</param>
        protected override void SyncBITSJob(Impl.DownloadJobImpl job)
        {
            if (job != null)
            {
                // A null job is a no-op, but a job missing from the cache throws instead of
                // triggering a reload.
                IBackgroundCopyJob bitsJob = mBGJobs.GetItem(job.ID);
                if (bitsJob != null)
                {
                    // File progress is refreshed before the state is read, and stays refreshed
                    // even if reading the state then fails.
                    UpdateFiles(job, bitsJob);
                    try
                    {
                        BG_JOB_STATE tmpState;
                        bitsJob.GetState(out tmpState);
                        switch (tmpState)
                        {
                            case BG_JOB_STATE.BG_JOB_STATE_CONNECTING:
                            case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING:
                                job.Status = Int.Transfer.DownloadJobStateEnum.IN_PROGRESS;
                                break;
                            // An ERROR job becomes READY_FOR_READ just like a transferred one; the
                            // per-file errors set in JobError tell them apart. CANCELLED is not
                            // listed here and maps to UNKNOWN.
                            case BG_JOB_STATE.BG_JOB_STATE_ERROR:
                            case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED:
                                job.Status = Int.Transfer.DownloadJobStateEnum.READY_FOR_READ;
                                break;
                            case BG_JOB_STATE.BG_JOB_STATE_SUSPENDED:
                                job.Status = Int.Transfer.DownloadJobStateEnum.SUSPENDED_USER;
                                break;
                            default:
                                job.Status = Int.Transfer.DownloadJobStateEnum.UNKNOWN;
                                break;
                        }
                    }
                    catch (Int.Exception.DownloadException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        logger.Debug("Exception syncing BITS job (ID=" + job.ID + "): " + e.Message);

                        mBitsFailures++;
                        if ( mBitsFailures >= MAX_BITS_FAILURES )
                        {
                            mIsServiceActive = false;
                        }

                        throw new Int.Exception.DownloadException("Error retrieving job status from BITS.", e);
                    }
                }
                else
                {
                    throw new Int.Exception.DownloadException("Unrecognized BITS job associated with current OIP job.", null);
                }
            }
        }

        #endregion

        #region user initiated state change methods

        /// <summary>
        /// Suspends a BITS job.
        /// </summary>
        /// <param name="jobID">The OIP job ID</param>
        protected override void SuspendBITSJob(string jobID)
        {
            try
            {
                // A job missing from the cache is a no-op and still resets the counter.
                IBackgroundCopyJob bitsJob = mBGJobs.GetItem(jobID);

                if (bitsJob != null) bitsJob.Suspend();
                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception suspending BITS job (ID=" + jobID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error suspending BITS job.", e);
            }
        }

        /// <summary>
        /// Cancels (deletes) a BITS job.
        /// </summary>
        /// <param name="jobID">The OIP job ID</param>
        protected override void CancelBITSJob(string jobID)
        {
            try
            {
                IBackgroundCopyJob bitsJob = mBGJobs.GetItem(jobID);

                if (bitsJob != null)
                {
                    // Notifications are detached before Cancel so the cancellation does not come
                    // back through JobModification and mark the job FINAL_ERROR.
                    bitsJob.SetNotifyInterface(null);
                    bitsJob.Cancel();
                }
                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception cancelling BITS job (ID=" + jobID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error cancelling BITS job.", e);
            }
        }

        /// <summary>
        /// Resumes a BITS job.
        /// </summary>
        /// <param name="jobID">The OIP job ID</param>
        protected override void ResumeBITSJob(string jobID)
        {
            try
            {
                IBackgroundCopyJob bitsJob = mBGJobs.GetItem(jobID);

                if (bitsJob != null) bitsJob.Resume();
                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception resuming BITS job (ID=" + jobID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error resuming BITS job.", e);
            }
        }

        #endregion

        #region system initiated state change methods

        /// <summary>
        /// Finalizes a BITS job (ready for read only).
        /// </summary>
        /// <param name="jobID">The OIP job ID</param>
        protected override void FinalizeBITSJob(string jobID)
        {
            try
            {
                IBackgroundCopyJob bitsJob = mBGJobs.GetItem(jobID);

                if (bitsJob != null)
                {
                    // Set a flag indicating that we no longer need to know about events
                    bitsJob.SetNotifyInterface(null);

                    // The complete call is somewhat broken in that some of its state behavior is undefined
                    // regarding exit conditions. We know that the job is complete from callbacks.
                    bitsJob.Complete();
                }
                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception finalizing BITS job (ID=" + jobID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error finalizing job within BITS.", e);
            }
        }

        #endregion

        #region special methods

        #region AddBITSJob methods

        /// <summary>
        /// Adds an OIP job to the BITS manager to download.
        /// </summary>
        /// <param name="job">The OIP job to be added</param>
        /// <param name="remainingRetries">The number of retries to add a job after a failure.</param>
        /// <param name="delayMs">The delay between retry attempts.</param>
        private void AddBITSJob(Impl.DownloadJobImpl job, int remainingRetries, int delayMs)
        {
            // newBitsJob stays null until CreateJob succeeds, so RevertJob only cancels a BITS job
            // that actually exists.
            IBackgroundCopyJob newBitsJob = null;
            
            try
            {
                BackgroundCopyManager.GUID id;
                // Every attempt creates a new BITS job; RevertJob cancels a failed attempt's job
                // before the retry.
                this.mBGManager.CreateJob(job.DisplayName, BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out id ,out newBitsJob);
                newBitsJob.SetDisplayName(job.DisplayName);
                // LoadBITSJobs reclaims the job through this description; for example, owner "A"
                // and id "42" give "A#42". The owner must not contain "#", because the reload
                // splits at the first "#".
                newBitsJob.SetDescription(job.Owner + OWNER_DELIMITER + job.ID);
                newBitsJob.SetNoProgressTimeout((uint)job.NoProgressTimeout);
                if (job.Priority == Int.Transfer.DownloadPriorityEnum.FOREGROUND)
                    newBitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_FOREGROUND);
                else if (job.Priority == Int.Transfer.DownloadPriorityEnum.HIGH)
                    newBitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_HIGH);
                else if (job.Priority == Int.Transfer.DownloadPriorityEnum.NORMAL)
                    newBitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_NORMAL);
                else
                    newBitsJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_LOW);

                // Set the Proxy
                if (job.Proxy != null && job.Proxy.Usage != null)
                {
                    // A usage value other than these three, or a missing one, leaves the job's
                    // proxy settings at the BITS default.
                    if (job.Proxy.Usage.Equals("NO_PROXY"))
                    {
                        newBitsJob.SetProxySettings(BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY, job.Proxy.ProxyList, job.Proxy.BypassList);
                    }
                    else if (job.Proxy.Usage.Equals("OVERRIDE"))
                    {
                        newBitsJob.SetProxySettings(BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_OVERRIDE, job.Proxy.ProxyList, job.Proxy.BypassList);
                    }
                    else if (job.Proxy.Usage.Equals("PRECONFIG"))
                    {
                        newBitsJob.SetProxySettings(BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_PRECONFIG, job.Proxy.ProxyList, job.Proxy.BypassList);
                    }
                }
                
                newBitsJob.SetNotifyInterface(this);
                newBitsJob.SetNotifyFlags(BG_NOTIFY_FLAGS);

                // Callbacks carry only the BITS job, so the hash code of its GUID is mapped back
                // to the OIP id.
                this.mIdMap.Add(id.GetHashCode(), job.ID);
                this.mBGJobs.Add(job.ID, newBitsJob);

                // Adding the BITS job files
                for (int i = 0; i < job.Files.Size; i++)
                {
                    Impl.DownloadFileImpl file = job.Files.GetItem(i);
                    try
                    {
                        String parent = SpcfFile.CreateInstance(file.LocalName).ParentPath;
                        if (!SpcfDirectory.Exists(parent))
                            SpcfDirectory.CreateDirectory(parent);
                        newBitsJob.AddFile(file.RemoteName, file.LocalName);
                    }
                    catch (Exception e)
                    {
                        // A bad file aborts the whole job with a DownloadException, which is not
                        // retried.
                        throw new Int.Exception.DownloadException("The system failed to queue the current job for transfer. The transfer file " + file.RemoteName + " -> " + file.LocalName + 
                            " is invalid.", e);
                    }
                }
                
                mBitsFailures = 0;
            }
            catch (Int.Exception.DownloadException e)
            {
                // DownloadExceptions are reverted and rethrown without a retry and without being
                // counted.
                RevertJob(job, newBitsJob);
                logger.Warn(e);
                throw;
            }
            catch (Exception e)
            {
                string message = "Exception adding BITS job (id: " + job.ID +"). " + remainingRetries + " Retries remain. " + e.Message;
                logger.Error(message, e);

                RevertJob(job, newBitsJob);
                mBitsFailures++;

                // Retries recurse one level per attempt. The defaults allow 9 retries, 10 attempts
                // in all, and up to 9 × 5000 ms = 45 s of sleeping on the calling thread.
                if (remainingRetries > 0)
                {
                    // The service status is only logged, to help show why BITS failed.
                    using (ServiceController BITSService = new ServiceController("Background Intelligent Transfer Service"))
                        logger.Info("BITS service current status: " + BITSService.Status.ToString() + ". Sleeping for " + delayMs + "ms.");
                    remainingRetries = remainingRetries - 1;
                    SpcfThread.Sleep( delayMs );
                    AddBITSJob(job, remainingRetries, delayMs);
                }
                else
                {
                    // The limit is checked only after the last retry. Each failed attempt added
                    // one to the counter, so with the defaults ten failures already exceed
                    // MAX_BITS_FAILURES.
                    if ( mBitsFailures >= MAX_BITS_FAILURES )
                    {
                        mIsServiceActive = false;
                    }
                    throw new Int.Exception.DownloadException("Unexpected error adding transfer job to BITS.", e);
                }
            }
        }

        /// <summary>
        /// Add BITS job.  Wrapper to default the remainingRetries and the delay.
        /// </summary>
        /// <param name="job"></param>
        protected override void AddBITSJob(Impl.DownloadJobImpl job)
        {
            // Uses the public static retry settings, which apply to every instance at once.
            AddBITSJob(job, ADD_JOB_MAX_RETRY, ADD_JOB_RETRY_INTERVAL_MS);
        }
        #endregion

        #region callback methods

        /// <summary>
        /// Specifies that a job has completed without error.
        /// </summary>
        /// <param name="job">The BITS job.</param>
        public void JobTransferred(BackgroundCopyManager.IBackgroundCopyJob job)
        {
            BackgroundCopyManager.GUID id;
            Impl.DownloadJobImpl oipJob = null;
            try
            {
                job.GetId(out id);
                string jobID = mIdMap.GetItem(id.GetHashCode());

                // A BITS job that is not in mIdMap or mDownloadJobs is ignored.
                if (jobID != null)
                {
                    oipJob = this.mDownloadJobs.GetItem(jobID);

                    // Update the OIP job's state (not sure that this ever happens)
                    if (oipJob != null)
                    {
                        oipJob.Status = Int.Transfer.DownloadJobStateEnum.READY_FOR_READ;
                        // prereq to the complete call and provides other info about files that would 
                        // be terribly inconvenient to calculate on callback
                        UpdateFiles(oipJob, job);
                    }
                }

                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception handling transferred BITS job: " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("BITS failure reporting job completion status.", e);
            }
        }

        /// <summary>
        /// Specifies that BITS has unexpectedly modified a job.
        /// </summary>
        /// <param name="job">The BITS job.</param>
        /// <param name="mod">The type of modification.</param>
        public void JobModification(BackgroundCopyManager.IBackgroundCopyJob job, uint mod)
        {
            BackgroundCopyManager.GUID id;
            Impl.DownloadJobImpl oipJob = null;
            BackgroundCopyManager.BG_JOB_STATE jobstate;
            // Only cancellation is acted on; other modifications are ignored. The state is read
            // outside the try, so a failure here is neither counted nor wrapped.
            job.GetState(out jobstate);

            if ( jobstate == BG_JOB_STATE.BG_JOB_STATE_CANCELLED )
            {
                try
                {
                    job.GetId(out id);
                    string jobID = mIdMap.GetItem(id.GetHashCode());

                    if (jobID != null)
                    {
                        oipJob = this.mDownloadJobs.GetItem(jobID);

                        // Not sure if OIP should address modifications (or issues iwth NPT). 
                        // Not really sure what case would cause a modification notificiation that wouldn't 
                        // also be addressed by the ACKNOWLEDGE response code from HTTP
                        if (oipJob != null)
                        {
                            oipJob.Status = Int.Transfer.DownloadJobStateEnum.FINAL_ERROR;
                        }
                    }
                    else
                    {
                        logger.Info("OIP Received JobModication message for BITS job not in our cache: " + jobID);
                    }

                    mBitsFailures = 0;
                }
                catch (Exception e)
                {
                    logger.Debug("Exception handling transferred BITS job: " + e.Message);

                    mBitsFailures++;
                    if ( mBitsFailures >= MAX_BITS_FAILURES )
                    {
                        mIsServiceActive = false;
                    }
                
                    throw new Int.Exception.DownloadException("BITS failure reporting job completion status.", e);
                }            
            }
        }

        /// <summary>
        /// Specifies that a job has encountered en error.
        /// </summary>
        /// <param name="job">The BITS job.</param>
        /// <param name="error">The error interface.</param>
        public void JobError(BackgroundCopyManager.IBackgroundCopyJob job, BackgroundCopyManager.IBackgroundCopyError error)
        {
            Impl.DownloadJobImpl oipJob = null;
            Impl.DownloadFileImpl oipFile = null;
            BackgroundCopyManager.GUID id;
            BackgroundCopyManager.IBackgroundCopyFile bitsFile = null;
            string localName = "";

            // Failures of the BITS calls in this callback are not caught or counted. The job is
            // found through mIdMap and the file by its exact local name.
            job.GetId(out id);
            string jobID = mIdMap.GetItem(id.GetHashCode());

            if (jobID != null)
            {
                int i;

                oipJob = this.mDownloadJobs.GetItem(jobID);
                if (oipJob != null)
                {
                    error.GetFile(out bitsFile);
                    bitsFile.GetLocalName(out localName);

                    for (i = 0; i < oipJob.Files.Size; i++)
                    {
                        if (localName.Equals(oipJob.Files.GetItem(i).LocalName))
                        {

                            oipFile = oipJob.Files.GetItem(i);
                            break;
                        }
                    }

                    // Whether or not a file matched, the job is set to READY_FOR_READ afterwards.
                    if (oipFile != null)
                    {
                        // Set the error state
                        BackgroundCopyManager.BG_ERROR_CONTEXT context;
                        int errorCode;
                        error.GetError(out context, out errorCode);
                        oipFile.ErrorCodeSpecific = errorCode;
                        string errorDesc;
                        // The description is requested in the language of the current UI culture.
                        error.GetErrorDescription(System.Convert.ToUInt32(System.Threading.Thread.CurrentThread.CurrentUICulture.LCID), out errorDesc);
         
                        // Error contexts that are not listed become GENERAL_ERROR.
                        switch (context)
                        {
                            case BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_GENERAL_TRANSPORT:
                                oipFile.SetError(Int.Transfer.DownloadFileStateEnum.COMMUNICATION_ERROR, errorDesc);
                                break;
                            case BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER:
                                oipFile.SetError(Int.Transfer.DownloadFileStateEnum.PROXY_ERROR, errorDesc);
                                break;
                            case BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION:
                                oipFile.SetError(Int.Transfer.DownloadFileStateEnum.PROXY_ERROR, errorDesc);
                                break;
                            case BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_LOCAL_FILE:
                                oipFile.SetError(Int.Transfer.DownloadFileStateEnum.PASSPORT_ERROR, errorDesc);
                                break;
                            case BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_REMOTE_FILE:
                                oipFile.SetError(Int.Transfer.DownloadFileStateEnum.CONTENT_ERROR, errorDesc);
                                break;
                            default:
                                oipFile.SetError(Int.Transfer.DownloadFileStateEnum.GENERAL_ERROR, errorDesc);
                                break;
                        }
                    }
                    else
                    {
                        logger.Debug("BITS error references a file that is not in the specified job: " + localName + "(jobID=" + jobID + ")");
                    }

                    // Set the job state
                    oipJob.Status = Int.Transfer.DownloadJobStateEnum.READY_FOR_READ;
                }
                else
                {                    
                    logger.Debug("BITS error references a job that cannot be found: " + jobID);
                }
            }
        }

        #endregion

        #region supporting methods

        /// <summary>
        /// Inflates the job manager with BITS jobs.
        /// </summary>
        private void LoadBITSJobs(string owner)
        {
            BackgroundCopyManager.IEnumBackgroundCopyJobs jobEnumeration;
            BackgroundCopyManager.IBackgroundCopyJob tmpBitsJob;
            uint fetched = 0;
            string desc;
            uint tempUint;
            // Flag 1 asks BITS for the jobs of every user; 0 asks for the current user's jobs
            // only.
            uint JOB_ENUM_ALL_USERS = 1;

            try
            {
                try
                {
                    // First try to inspect BITS jobs from all users
                    mBGManager.EnumJobs(JOB_ENUM_ALL_USERS, out jobEnumeration);
                }
                catch (Exception ex)
                {
                    // GetJobEnum with JOB_ENUM_ALL_USERS flag throws access denied exception to non-priviledged users.
                    // We catch and ignore it, and recover by falling back to current user only.

                    string message = "Disabling cross user BITS jobs, likely because this ";
                    message += "user does not have priviledges to do so. ";

                    logger.Info(message);
                    
                    message += "Recovering by loading only the current user's ";
                    message += "jobs. Rootcause Exception is of type " + ex.GetType().ToString() + " with Message: ";
                    message += ex.Message;
                    logger.Debug(message);

                    mBGManager.EnumJobs(0, out jobEnumeration);
                }

                // Enumerates through the BITS jobs
                do
                {
                    // Fetches one job per call; the loop ends when a call returns none.
                    jobEnumeration.Next(1, out tmpBitsJob, ref fetched);
                    if (fetched == 1)
                    {
                        // Pull out the description; if it matches the owner pattern then add it to our collection
                        tmpBitsJob.GetDescription(out desc);
                        // The prefix includes the delimiter, so owner "A" does not adopt the jobs
                        // of owner "AB".
                        if (desc.StartsWith(owner + OWNER_DELIMITER))
                        {
                            // We register the job to notify us for each of these events
                            tmpBitsJob.SetNotifyInterface(this);
                            tmpBitsJob.SetNotifyFlags(BG_NOTIFY_FLAGS);

                            // Populating the OIP job with BITS job data
                            Impl.DownloadJobImpl oipJob = new Impl.DownloadJobImpl();
                            // Splits at the first delimiter; for example, "A#42" gives Owner "A"
                            // and ID "42".
                            oipJob.Owner = desc.Substring(0, desc.IndexOf(OWNER_DELIMITER));
                            oipJob.ID = desc.Substring(desc.IndexOf(OWNER_DELIMITER) + OWNER_DELIMITER.Length);

                            tmpBitsJob.GetDisplayName(out desc);
                            oipJob.DisplayName = desc;

                            tmpBitsJob.GetNoProgressTimeout(out tempUint);
                            oipJob.NoProgressTimeout = (int)tempUint;

                            // Setting up the files
                            LoadBITSFiles(oipJob, tmpBitsJob);

                            // Providing connectivity
                            UpdateJobPriority(oipJob, tmpBitsJob);
                            UpdateJobState(oipJob, tmpBitsJob);
                            UpdateJobProxy(oipJob, tmpBitsJob);

                            BackgroundCopyManager.GUID guid;
                            tmpBitsJob.GetId(out guid);

                            this.mIdMap.Add(guid.GetHashCode(), oipJob.ID);
                            this.mBGJobs.Add(oipJob.ID, tmpBitsJob);
                            // A reload keeps the job objects already cached, which callers hold
                            if (this.mDownloadJobs.GetItem(oipJob.ID) == null)
                            {
                                this.mDownloadJobs.Add(oipJob.ID, oipJob);
                            }
                        }
                    }
                } while (fetched == 1);
                mBitsFailures = 0;
            }
            // Handle OIP exceptions with a handoff
            catch (Int.Exception.DownloadException e)
            {
                throw e;
            }
            // Handle others exceptions with a wrap then a handoff
            catch (Exception e)
            {
                logger.Debug("Exception loading BITS jobs: " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error loading BITS jobs.", e);
            }
        }

        /// <summary>
        /// Inflates the job with BITS file data.
        /// </summary>
        /// <param name="job">The OIP transfer job.</param>
        /// <param name="bitsJob">The BITS job containing relevant jobs.</param>
        private void LoadBITSFiles(Impl.DownloadJobImpl job, BackgroundCopyManager.IBackgroundCopyJob bitsJob)
        {
            // Each BITS file becomes a new OIP file with the same local and remote names, and its
            // progress is copied from BITS.
            try
            {
                string localName;
                string remoteName;
                Impl.DownloadFileImpl tmpFile;
                SpcfArrayList<BackgroundCopyManager.IBackgroundCopyFile> bitsFiles = RetrieveBITSFiles(bitsJob);

                for (int i = 0; i < bitsFiles.Size; i++)
                {
                    BackgroundCopyManager.IBackgroundCopyFile file = bitsFiles.GetItem(i);
                    file.GetLocalName(out localName);
                    file.GetRemoteName(out remoteName);

                    tmpFile = new Impl.DownloadFileImpl(localName, remoteName);
                    job.AddFile(tmpFile);
                    SetFileProgress(tmpFile, file);
                }
                mBitsFailures = 0;
            }
            // Handle OIP exceptions with a handoff
            catch (Int.Exception.DownloadException e)
            {
                throw e;
            }
            // Handle others exceptions with a wrap then a handoff
            catch (Exception e)
            {
                logger.Debug("Exception retrieving BITS job files (ID=" + job.ID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error loading transfer files within BITS.", e);
            }
        }

        /// <summary>
        /// Synchronizes the BITS (persistent cache) data with the job.
        /// </summary>
        /// <param name="job">The OIP job.</param>
        /// <param name="bitsJob">The BITS job.</param>
        private void UpdateFiles(Impl.DownloadJobImpl job, BackgroundCopyManager.IBackgroundCopyJob bitsJob)
        {
            // Files are matched by local name. BITS files with no OIP match, and OIP files with no
            // BITS match, are left unchanged.
            try
            {
                string localName;
                SpcfArrayList<BackgroundCopyManager.IBackgroundCopyFile> bitsFiles = RetrieveBITSFiles(bitsJob);

                for (int i = 0; i < bitsFiles.Size; i++)
                {
                    BackgroundCopyManager.IBackgroundCopyFile file = bitsFiles.GetItem(i);
                    file.GetLocalName(out localName);

                    for (int j = 0; j < job.Files.Size; j++)
                    {
                        Impl.DownloadFileImpl currentFile = job.Files.GetItem(j);
                        if (currentFile.LocalName.Equals(localName))
                        {
                            SetFileProgress(currentFile, file);
                            break;
                        }
                    }
                }
                mBitsFailures = 0;
            }
            // Handle OIP exceptions with a handoff
            catch (Int.Exception.DownloadException e)
            {
                throw e;
            }
            // Handle others exceptions with a wrap then a handoff
            catch (Exception e)
            {
                logger.Debug("Exception updating BITS job files (ID=" + job.ID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error retrieving job progress from BITS.", e);
            }
        }

        /// <summary>
        /// Returns the file enumeration from the specified BITS job
        /// </summary>
        /// <param name="bitsJob">The BITS job to enumerate</param>
        /// <returns>The file enumeration</returns>
        private SpcfArrayList<BackgroundCopyManager.IBackgroundCopyFile> RetrieveBITSFiles(BackgroundCopyManager.IBackgroundCopyJob bitsJob)
        {
            BackgroundCopyManager.IEnumBackgroundCopyFiles fileEnumeration;
            BackgroundCopyManager.IBackgroundCopyFile tmpBitsFile;
            uint fetched = 0;
            SpcfArrayList<BackgroundCopyManager.IBackgroundCopyFile> bitsFiles = SpcfFactory.Instance.CreateArrayList<BackgroundCopyManager.IBackgroundCopyFile>();

            try
            {
                // The enumeration is copied into a list so callers can index it and read its size.
                bitsJob.EnumFiles(out fileEnumeration);

                do
                {
                    fileEnumeration.Next(1, out tmpBitsFile, ref fetched);
                    if (fetched == 1) bitsFiles.Add(tmpBitsFile);
                } while (fetched == 1);

                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception retrieving BITS job files: " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error retrieving transfer files within BITS.", e);
            }

            return bitsFiles;
        }

        /// <summary>
        /// Specifies progress of the current BITS file within the OIP file.
        /// </summary>
        /// <param name="file">The OIP file.</param>
        /// <param name="bitsFile">The BITS file.</param>
        private void SetFileProgress(Impl.DownloadFileImpl file, BackgroundCopyManager.IBackgroundCopyFile bitsFile)
        {
            BackgroundCopyManager._BG_FILE_PROGRESS fileProgress;
            bitsFile.GetProgress(out fileProgress);

            // Only sizes up to Int64.MaxValue fit Convert.ToInt64. BITS reports an unknown size as
            // ulong.MaxValue, which fails this test, so BytesTotal then keeps its previous value.
            if (fileProgress.BytesTotal <= BG_SIZE_UNKNOWN)
            {
                file.BytesTotal = System.Convert.ToInt64(fileProgress.BytesTotal);
            }
            
            file.BytesTransferred = System.Convert.ToInt64(fileProgress.BytesTransferred);
        }

        /// <summary>
        /// Converts BITS priority to OIP priority.
        /// </summary>
        /// <param name="currentJob">The OIP job.</param>
        /// <param name="retrievedjob">The BITS job.</param>
        private void UpdateJobPriority(Impl.DownloadJobImpl currentJob, BackgroundCopyManager.IBackgroundCopyJob retrievedJob)
        {
            try
            {
                BackgroundCopyManager.BG_JOB_PRIORITY bitsPriority;

                retrievedJob.GetPriority(out bitsPriority);
                // Anything not listed, including BITS LOW, maps to LOW.
                switch (bitsPriority)
                {
                    case BG_JOB_PRIORITY.BG_JOB_PRIORITY_FOREGROUND:
                        currentJob.Priority = Int.Transfer.DownloadPriorityEnum.FOREGROUND;
                        break;
                    case BG_JOB_PRIORITY.BG_JOB_PRIORITY_HIGH:
                        currentJob.Priority = Int.Transfer.DownloadPriorityEnum.HIGH;
                        break;
                    case BG_JOB_PRIORITY.BG_JOB_PRIORITY_NORMAL:
                        currentJob.Priority = Int.Transfer.DownloadPriorityEnum.NORMAL;
                        break;
                    default:
                        currentJob.Priority = Int.Transfer.DownloadPriorityEnum.LOW;
                        break;
                }

                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception updating BITS job priority (ID=" + currentJob.ID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error updating job priority within BITS.", e);
            }
        }

        /// <summary>
        /// Converts BITS state to OIP state.
        /// </summary>
        /// <param name="currentJob">The OIP job.</param>
        /// <param name="retrievedjob">The BITS job.</param>
        private void UpdateJobState(Impl.DownloadJobImpl currentJob, BackgroundCopyManager.IBackgroundCopyJob retrievedJob)
        {
            try
            {
                BackgroundCopyManager.BG_JOB_STATE bitsState;

                retrievedJob.GetState(out bitsState);
                switch (bitsState)
                {
                    // Unlike SyncBITSJob, this switch maps CANCELLED to FINAL_ERROR, as
                    // JobModification does.
                    case BG_JOB_STATE.BG_JOB_STATE_ERROR:
                    case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED:
                        currentJob.Status = Int.Transfer.DownloadJobStateEnum.READY_FOR_READ;
                        break;
                    case BG_JOB_STATE.BG_JOB_STATE_CONNECTING:
                    case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING:
                        currentJob.Status = Int.Transfer.DownloadJobStateEnum.IN_PROGRESS;
                        break;
                    case BG_JOB_STATE.BG_JOB_STATE_CANCELLED:
                        currentJob.Status = Int.Transfer.DownloadJobStateEnum.FINAL_ERROR;
                        break;
                    case BG_JOB_STATE.BG_JOB_STATE_SUSPENDED:
                        currentJob.Status = Int.Transfer.DownloadJobStateEnum.SUSPENDED_USER;
                        break;
                    default:
                        currentJob.Status = Int.Transfer.DownloadJobStateEnum.UNKNOWN;
                        break;
                }

                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception updating BITS job state (ID=" + currentJob.ID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error retrieving job state from within BITS.", e);
            }
        }

        /// <summary>
        /// Converts BITS proxy to OIP proxy.
        /// </summary>
        /// <param name="currentJob">The OIP job.</param>
        /// <param name="retrievedjob">The BITS job.</param>
        private void UpdateJobProxy(Impl.DownloadJobImpl currentJob, BackgroundCopyManager.IBackgroundCopyJob retrievedJob)
        {
            try
            {
                BG_JOB_PROXY_USAGE bitsProxyUsage;
                string proxyUrlList;
                string bypassList;

                retrievedJob.GetProxySettings(out bitsProxyUsage, out proxyUrlList, out bypassList);
                // Any other usage leaves Proxy unchanged.
                switch (bitsProxyUsage)
                {
                    case BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY:
                        currentJob.Proxy = new Int.Transfer.DownloadProxy("NO_PROXY", proxyUrlList, bypassList);
                        break;
                    case BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_OVERRIDE:
                        currentJob.Proxy = new Int.Transfer.DownloadProxy("OVERRIDE", proxyUrlList, bypassList);
                        break;
                    case BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_PRECONFIG:
                        currentJob.Proxy = new Int.Transfer.DownloadProxy("PRECONFIG", proxyUrlList, bypassList);
                        break;
                }

                mBitsFailures = 0;
            }
            catch (Exception e)
            {
                logger.Debug("Exception updating BITS job proxy settings (ID=" + currentJob.ID + "): " + e.Message);

                mBitsFailures++;
                if ( mBitsFailures >= MAX_BITS_FAILURES )
                {
                    mIsServiceActive = false;
                }

                throw new Int.Exception.DownloadException("Error updating job proxy information within BITS.", e);
            }
        }

        /// <summary>
        /// Reverts the BITS job state to its prior state.
        /// </summary>
        /// <param name="job">The OIP job.</param>
        /// <param name="newJob">The BITS job.</param>
        private void RevertJob(Impl.DownloadJobImpl job, BackgroundCopyManager.IBackgroundCopyJob newJob)
        {
            // Undoes a failed AddBITSJob attempt: drops the cache entry, sets the job back to NEW
            // and cancels the partial BITS job. Failures here are logged and swallowed, so the
            // caller's original exception is the one that propagates.
            try
            {
                this.mBGJobs.Remove(job.ID);
                job.Status = Int.Transfer.DownloadJobStateEnum.NEW;
                if (newJob != null) newJob.Cancel();
            }
            catch (Exception e)
            {
                logger.Info("Unable to RevertJob; Doing so caused a BITS-related exception which was swallowed. " + e.Message);
            }
            
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
