using System;

using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.DataTransfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer
{
	/// <summary>
	/// Transfer sub-broker that passes each download-job call on to an HTTPDownloadManagerSpecific.
	/// Most calls check AssertUsageEnabled first; the job id is not checked here.
	/// </summary>
	public class TransferBrokerImpl : AbstractSubBroker, ITransferBroker
	{
		private static string sClassName = "TransferBrokerImpl.class";
		private static SpcfLogger sLogger = SpcfLogManager.GetLogger(typeof(TransferBrokerImpl));
		private const string TRANSFER_SUBDIRECTORY = "Transfer";
		internal IInternalOIPConfiguration mOIPConfiguration;

		private HTTPDownloadManagerSpecific mDLManager;
		private PersistenceManager mPerMan;

		private string mOipBrokerId;

		public TransferBrokerImpl(IInternalOIPConfiguration config, string oipBrokerId)
		{
			mOIPConfiguration = config;

			// The persistence manager has to exist and be initialized before the download manager
			// is built, because it is handed to that manager's constructor.
			mPerMan = new PersistenceManager();

			try
			{
				mOipBrokerId = oipBrokerId;
				// Persistence for this broker goes in the "Transfer" subdirectory under the
				// configured path and is keyed by the broker id.
				mPerMan.Initialize(config.PersistencePath, TRANSFER_SUBDIRECTORY, false, false, mOipBrokerId);
				sLogger.Debug("TransferBroker PersistenceManager initialized successfully.");
			}
			catch (OIPClientPersistenceException e)
			{
				// Persistence failures are rewrapped as a plain Exception. The message is kept and
				// the original is kept as the inner exception.
				throw new Exception(e.Message, e);
			}
			catch (PersistenceStorageSizeException s)
			{
				throw new Exception(s.Message, s);
			}
			mDLManager = new HTTPDownloadManagerSpecific(config.PersistencePath, config.CustomerId, mPerMan);
		}

		public TransferBrokerImpl(string downloadPath, string owner,
			bool tryBITS)
		{
			// This constructor never assigns mPerMan, so the download manager gets null here.
			mDLManager = new HTTPDownloadManagerSpecific(downloadPath, owner,
				mPerMan, tryBITS);
		}

		public virtual void Deinitialize()
		{
			try
			{
				// mPerMan is null when the download-path constructor was used, hence the check.
				if (mPerMan != null)
				{
					// Persistence is shut down first. If this throws, the method exits before the
					// download manager is deinitialized.
					mPerMan.Deinitialize();
				}
			}
			catch (OIPClientPersistenceException e)
			{
				string errMsg = "Failed to deInitialize PersistenceManager. Erroring out ";
				errMsg = errMsg + "of TransferBroker deInitialize() method. " + e.Message;
				sLogger.Warn(errMsg);

				throw new Exception(errMsg, e);
			}

			try
			{
				if (mDLManager != null)
				{
					mDLManager.DeInitialize();
				}
			}
			catch (Exception e)
			{
				string errMsg = "Failed to deInitialize DownloadManager. Erroring out ";
				errMsg = errMsg + "of TransferBroker deInitialize() method. " + e.Message;
				sLogger.Warn(errMsg);

				throw new Exception(errMsg, e);
			}
		}

		/// <summary> Add a new download job to the ITransferBroker.</summary>
		/// <param name="job">
		/// - INewDownloadJob containing meta data describing the
		/// download job.
		/// </param>
		/// <returns> IQueuedDownloadJob representing the added download job.</returns>
		/// <exception cref="InconsistentUsageException.">
		/// - if the Messaging Client API could not detect an:
		/// unavailable file path, the directory is not writable,
		/// the directory is not readable, or a similarly named
		/// destination files already exist in the specified directory.
		/// </exception>
		public virtual IQueuedDownloadJob AddJob(INewDownloadJob job)
		{
			AssertUsageEnabled();
			// The job must be a DownloadJobImpl that also implements IQueuedDownloadJob, or a cast
			// throws InvalidCastException. The same object is returned, not a copy.
			mDLManager.AddJob((DownloadJobImpl)job);
			return (IQueuedDownloadJob)job;
		}

		/// <summary> Suspends the specified download job.</summary>
		/// <param name="jobID">
		/// - The unique JobID of the job to suspend.
		/// </param>
		/// <exception cref="InconsistentUsageException.">
		/// If the jobID is malformed or does not exist.
		/// </exception>
		public virtual void SuspendJob(System.String jobID)
		{
			AssertUsageEnabled();
			mDLManager.SuspendJob(jobID);
		}

		/// <summary> Cancels the specified download job.</summary>
		/// <param name="jobID">
		/// - The unique JobID of the job to cancel.
		/// </param>
		/// <exception cref="InconsistentUsageException.">
		/// If the jobID is malformed or does not exist.
		/// </exception>
		public virtual void CancelJob(System.String jobID)
		{
			AssertUsageEnabled();
			mDLManager.CancelJob(jobID);
		}

		/// <summary> Resumes the specified download job.</summary>
		/// <param name="jobID">
		/// - The unique JobID of the download job to
		/// resume.
		/// </param>
		/// <exception cref="InconsistentUsageException.">
		/// if the specified jobID is malformed or does not exist.
		/// </exception>
		public virtual void ResumeJob(System.String jobID)
		{
			AssertUsageEnabled();
			mDLManager.ResumeJob(jobID);
		}

		/// <summary> Finalizes the specified download job.</summary>
		/// <param name="jobID">
		/// The unique JobID of the download job to
		/// finalize.
		/// </param>
		/// <exception cref="InconsistentUsageException.">
		/// if the specified jobID is malformed or does not exist.
		/// </exception>
		public virtual void FinalizeJob(System.String jobID)
		{
			AssertUsageEnabled();
			mDLManager.FinalizeJob(jobID);
		}

		/// <summary> Cancel all active jobs currently running in the context of the
		/// ITransferBroker.</summary>
		/// <exception cref="InconsistentUsageException.">
		/// if the downloadManagerRef object is null, meaning
		/// the system is not properly initialized.
		/// </exception>
		public virtual void CancelAllJobs()
		{
			// Reading Jobs runs AssertUsageEnabled once, and each CancelJob call runs it again.
			SpcfList<object> jobs = Jobs;
			ISpcfIterator<object> iter = jobs.Iterator;

			while (iter.HasNext())
			{
				IQueuedDownloadJob downloadJob = (IQueuedDownloadJob)iter.Next();
				CancelJob(downloadJob.ID);
			}
		}

		/// <summary> Handles Download Job Not Found and other usage exceptions</summary>
		/// <returns> Job if it exists.</returns>
		/// <exception cref="InconsistentUsageException.">
		/// Whenever the download job is not found
		/// or the client is incorrectly using one of our API methods.
		/// </exception>
		public virtual IQueuedDownloadJob GetJobByID(System.String jobID)
		{
			AssertUsageEnabled();
			return mDLManager.GetJobByID(jobID);
		}

		/// <summary> Adjust the No-Progress Timeout period of the specified job.</summary>
		/// <param name="jobID">
		/// - The unique jobID of the job to adjust the
		/// No-Progress Timeout period for.
		/// </param>
		/// <param name="newTimeout">- The new No-Progress Timeout period for the job.</param>
		/// <exception cref="InconsistentUsageException.">
		/// - if the Download Manager enters an incorrect state
		/// (caused by improper API Usage)
		/// </exception>
		public virtual void AdjustJobNoProgressTimeout(System.String jobId, int newTimeout)
		{
			// -- Be sure the timeout is within a reasonable range:
			//    at most 20 years (7300 days), expressed in seconds.
			if (newTimeout < 1 || newTimeout > 7300 * 24 * 60 * 60)
			{
				string errMsg =
					"ITransferBroker.adjustJobNoProgressTimeout " + "newTimeout value " + newTimeout
						+ " is invalid.";
				throw new InconsistentUsageException(errMsg);
			}
			DownloadJobImpl downloadJob = mDLManager.GetJobByID(jobId);

			// An unknown job throws InconsistentUsageException here, unlike the priority methods,
			// which do nothing for an unknown job.
			if (downloadJob == null)
			{
				string msg = "Download Job " + jobId + " was not found in the system.";
				throw new InconsistentUsageException(msg);
			}

			// Call the Manager if the Job exists
			if (downloadJob != null)
			{
				mDLManager.UpdateJobTimeout(jobId, newTimeout);
			}
		}

		/// <summary> Adjust the priority of the specified job.</summary>
		/// <param name="jobID"> - The unique JobID of the job to adjust priority of.</param>
		/// <param name="priority">- The new priority of the job.</param>
		public virtual void AdjustJobPriority(System.String jobID, DownloadPriorityEnum priority
			)
		{
			// If the job is not found, nothing happens and no exception is thrown.
			DownloadJobImpl downloadJob = mDLManager.GetJobByID(jobID);

			// Call the Manager if the Job exists
			if (downloadJob != null)
			{
				mDLManager.UpdatePriority(jobID, priority);
			}
		}

		/// <summary> Promote the priority of the specified job up one level.</summary>
		/// <param name="jobID">The unique JobID of the job to adjust priority of.</param>
		public virtual void PromoteJobPriority(System.String jobID)
		{
			AssertUsageEnabled();
			DownloadJobImpl downloadJob = mDLManager.GetJobByID(jobID);

			// Call the Manager if the Job exists
			if (downloadJob != null)
			{
				// Moves up one step: LOW -> NORMAL -> HIGH -> CRITICAL. A job at CRITICAL, or at
				// any other value, keeps its priority.
				DownloadPriorityEnum currentPriority = downloadJob.Priority;
				if (currentPriority == DownloadPriorityEnum.LOW)
				{
					mDLManager.UpdatePriority(jobID, DownloadPriorityEnum.NORMAL);
				}
				else if (currentPriority == DownloadPriorityEnum.NORMAL)
				{
					mDLManager.UpdatePriority(jobID, DownloadPriorityEnum.HIGH);
				}
				else if (currentPriority == DownloadPriorityEnum.HIGH)
				{
					mDLManager.UpdatePriority(jobID, DownloadPriorityEnum.CRITICAL);
				}
				else
				{
					// It is at CRITICAL already, or something else.
					// either way, we can't go any further.
				}
			}
		}

		/// <summary> Demote the priority of the specified job down one level.</summary>
		/// <param name="jobID">The unique JobID of the job to adjust priority of.</param>
		public virtual void DemoteJobPriority(System.String jobID)
		{
			AssertUsageEnabled();
			DownloadJobImpl downloadJob = mDLManager.GetJobByID(jobID);

			// Call the Manager if the Job exists
			if (downloadJob != null)
			{
				// Moves down one step: CRITICAL -> HIGH -> NORMAL -> LOW. A job at LOW, or at any
				// other value, keeps its priority.
				DownloadPriorityEnum currentPriority = downloadJob.Priority;
				if (currentPriority == DownloadPriorityEnum.CRITICAL)
				{
					mDLManager.UpdatePriority(jobID, DownloadPriorityEnum.HIGH);
				}
				else if (currentPriority == DownloadPriorityEnum.HIGH)
				{
					mDLManager.UpdatePriority(jobID, DownloadPriorityEnum.NORMAL);
				}
				else if (currentPriority == DownloadPriorityEnum.NORMAL)
				{
					mDLManager.UpdatePriority(jobID, DownloadPriorityEnum.LOW);
				}
				else
				{
					// It is at LOW already, or something else.
					// either way, we can't go any further.
				}
			}
		}

		/// <summary>
		/// Determines whether the transfer broker is using the download service.
		/// </summary>
		/// <returns>
		/// true - if the download manager reports the service as active,
		/// otherwise false.
		/// </returns>
		public virtual bool UsingDownloadService()
		{
			return mDLManager.IsServiceActive;
		}

		/// <summary> Access the Jobs of the ITransferBroker</summary>
		public virtual SpcfList<object> Jobs
		{
			get
			{
				AssertUsageEnabled();

				// Returns the download manager's own list.
				return mDLManager.Jobs;
			}
		}
	}
}
