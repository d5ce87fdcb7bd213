/*
 * Keeps download jobs in two in-memory lists, active and suspended, and mirrors them to an
 * optional PersistenceManager. AddJob places a new job in the suspended list, ResumeJob moves it
 * to the active list and SuspendJob moves it back. A subclass supplies the worker, through Run and
 * StartThread, that processes the active list. LoadDownloadJobs rebuilds both lists from stored
 * jobs. AddJob stores the job, and CancelJob and FinalizeJob remove the stored copy; with no
 * persistence manager these storage steps do nothing.
 */
using System;
using System.IO;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Portability.Io;
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Util;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer {
	public abstract class AbstractHTTPDownloadImpl : IDownloadJobManager {
		/// <summary>
		/// Chunk size for reads and writes: 32 * 1024 = 32768 bytes.
		/// </summary>
		protected const int MAX_BUFFER_SIZE = 32 * 1024;
		protected const int THREAD_SLEEP_IN_MILLIS = 1000;
		protected const string CLASS_NAME = "HTTPDirectDownloadImplSpecific";

		protected SpcfArrayList<DownloadJobImpl> mActiveJobs;
		protected SpcfArrayList<DownloadJobImpl> mSuspendedJobs;
		protected PersistenceManager mPersistManager;

		//
		// abstract methods
		//
		public abstract void DeInitialize();
		public abstract void Run();
		protected abstract void StartThread();

		//
		// IDownloadJobManagerMethods
		//
		public virtual void AddJob(DownloadJobImpl job) {
			// Every file's parent directory is made before the job is queued; a failure on any
			// file throws DownloadException and the job is added to no list.
			for (int i = 0; i < job.Files.Size; i++) {
				DownloadFileImpl jobFile = job.Files.GetItem(i);
				try {
					string parentPathStr = SpcfFile.CreateInstance(jobFile.LocalName).ParentPath;
					if (!SpcfDirectory.Exists(parentPathStr)) {
						SpcfDirectory.CreateDirectory(parentPathStr);
					}
				} catch (Exception e) {
					throw new DownloadException("The system failed to queue the current job for transfer. The transfer file "+ jobFile.RemoteName +" -> "+ jobFile.LocalName + " is invalid.",e);
				}

			}
			// New jobs start suspended and run only after ResumeJob moves them to the active list.
			mSuspendedJobs.Add(job);

			job.ID = StringUtil.GenerateInternalId();

			// The job is already listed in memory with its ID here, so a storage failure still
			// leaves it queued.
			try {
				PersistJob(job);
			} catch (OIPClientPersistenceException oipcpe) {
				String msg = "Unable to addJob; OIP Client unable to persist to disk. " + oipcpe.Message;
				throw new InternalDataException(msg, oipcpe);
			}
		}

		public virtual void UpdateJobTimeout(String jobID, int newTimeout) {
		}

		public virtual void UpdatePriority(String jobID, DownloadPriorityEnum priority) {
		}

		/// <summary>
		/// Searches active jobs first, then suspended ones, comparing IDs by Equals; returns null
		/// when no job matches.
		/// </summary>
		public virtual DownloadJobImpl GetJobByID(String jobID) {
			DownloadJobImpl currentJob = null;
			for (int i = 0; i < mActiveJobs.Size; i++) {
				currentJob = mActiveJobs.GetItem(i);
				if (currentJob.ID.Equals(jobID)) {
					return currentJob;
				}
			}

			for (int i = 0; i < mSuspendedJobs.Size; i++) {
				currentJob = mSuspendedJobs.GetItem(i);
				if (currentJob.ID.Equals(jobID)) {
					return currentJob;
				}
			}
			return null;
		}


		/// <summary>
		/// Only an active job moves; it is appended to the end of the suspended list, and an
		/// unknown or already suspended ID changes nothing.
		/// </summary>
		public virtual void SuspendJob(String jobID) {
			for (int i = 0; i < mActiveJobs.Size; i++) {
				if (mActiveJobs.GetItem(i).ID.Equals(jobID)) {
					mSuspendedJobs.Add(mActiveJobs.GetItem(i));
					mActiveJobs.RemoveAt(i);
					break;
				}
			}
		}

		public virtual void CancelJob(String jobID) {
			bool bFoundWhichQueue = false;
			for (int i = 0; i < mActiveJobs.Size; i++) {
				if (mActiveJobs.GetItem(i).ID.Equals(jobID)) {
					mActiveJobs.RemoveAt(i);
					bFoundWhichQueue = true;
					break;
				}
			}

			for (int i = 0; i < mSuspendedJobs.Size; i++) {
				if (mSuspendedJobs.GetItem(i).ID.Equals(jobID)) {
					mSuspendedJobs.RemoveAt(i);
					bFoundWhichQueue = true;
					break;
				}
			}
			// The stored copy is deleted only when the job was found in a list; a storage failure
			// surfaces as a plain Exception without the original as inner exception.
			if (bFoundWhichQueue) {
				try {
					DeletePersistedJob(jobID);
				} catch (OIPClientPersistenceException) {
					throw new Exception("Failed to delete cancelled job data.");
				}
			}
		}

		public virtual void ResumeJob(String jobID) {
			for (int i = 0; i < mSuspendedJobs.Size; i++) {
				DownloadJobImpl job = mSuspendedJobs.GetItem(i);
				if (job.ID.Equals(jobID)) {
					// Completed or in-progress jobs stay suspended; others go to the end of the
					// active list, behind any jobs already waiting.
					if (job.Status != DownloadJobStateEnum.COMPLETED && job.Status != DownloadJobStateEnum.INPROGRESS) {
						mActiveJobs.Add(job);
						mSuspendedJobs.RemoveAt(i);
					}
					break;
				}
			}
		}

		public virtual void FinalizeJob(String jobID) {
			try {
				// Only the stored copy is removed; the job stays in whichever in-memory list holds
				// it, and a storage failure is ignored.
				DeletePersistedJob(jobID);
			} catch (OIPClientPersistenceException) {
				// Unable to delete; oh well, no opertion this time...
			}
		}

		public virtual void LoadDownloadJobs() {
			if (mPersistManager != null) {
				SpcfArrayList<object> jobs = mPersistManager.RetrieveDownloadJobs();
				// Stored QUEUED jobs go straight to the active list and every other status is
				// loaded as suspended; the worker starts only when at least one job was loaded.
				for (int i = 0; i < jobs.Size; i++) {
					//split queue into active and suspended
					if (((DownloadJobImpl) jobs.GetItem(i)).Status == DownloadJobStateEnum.QUEUED) {
						mActiveJobs.Add((DownloadJobImpl) jobs.GetItem(i));
					} else {
						mSuspendedJobs.Add((DownloadJobImpl) jobs.GetItem(i));
					}
				}
				if (jobs.Size > 0)
					StartThread();
			}
		}


		protected virtual void PersistJob(DownloadJobImpl job) {
			if (mPersistManager != null) {
				mPersistManager.StoreDownloadJob(job);
			}
		}

		protected virtual void DeletePersistedJob(String jobID) {
			if (mPersistManager != null) {
				mPersistManager.DeleteDownloadJob(jobID);
			}
		}

		/// <summary>
		/// JobManager Interface method
		/// Always false for HTTP Direct
		/// </summary>
		public virtual bool UsingDownloadService()
		{
			return false;
		}

		public virtual SpcfArrayList<object> Jobs {
			get {
				// Builds a new list each call, active jobs first, so adding to or removing from
				// the result leaves both queues unchanged.
				SpcfArrayList<object> result = SpcfFactory.Instance.CreateArrayList<object>();
				for (int i = 0; i < mActiveJobs.Size; i++) {
					result.Add(mActiveJobs.GetItem(i));
				}
				for (int i = 0; i < mSuspendedJobs.Size; i++) {
					result.Add(mSuspendedJobs.GetItem(i));
				}
				return result;
			}
		} // Jobs
	} // end class
}
