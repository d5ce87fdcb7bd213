using System;

using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Portability.Reflect;
using Intuit.Spc.Foundations.Portability.Threading;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using ExtException = Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener;
using Msg = Intuit.Spc.Oip.Messaging.Client.Protocol.Msg;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Factory;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Job {
	/// <summary>Works Jobs from a JobQueue, finding Listeners for notification.</summary>
	public class JobProcessor {
		internal PersistenceManager mPerMan;
		internal IJobQueue mJobQueue;
		internal Externalapi.IMessageBroker mBackgroundMessageBroker;
		internal SpcfThread mWorkerThread;
		internal Msg.Job.MessagingJobWorker mWorker;
		internal SpcfHashMap<object, object> mListenerMap = SpcfFactory.Instance.CreateHashMap<object, object>();
		static readonly SpcfLogger logger = SpcfLogManager.GetLogger(typeof(JobProcessor));

		/// <summary>Constructor.	</summary>
		/// <exception cref="InternalDataException">if the PerMan isn't mgrReady </exception>
		/// <param name="pm">a (already-initialized) PerMan. </param>
		public JobProcessor(PersistenceManager pm) {
			logger.Trace("JobProcessor constructor start");

			// Null is checked first so that IsInitialized is never called on a null reference.
			if (pm == null) {
				string msg = "Unable to create JobProcessor - PersistenceManager is null.";
				throw new ExtException.InternalDataException(msg);
			}

			if (!pm.IsInitialized()) {
				string msg = "Unable to create JobProcessor - PersistenceManager is not initialized.";
				throw new ExtException.InternalDataException(msg);
			}

			mPerMan = pm;

			// The queue gets the same PersistenceManager that was just validated.
			mJobQueue = new ActivelyReloadsJobQueue(mPerMan);

			logger.Trace("JobProcessor constructor end");
		}

		/// <summary>Set up a new thread to process jobs (of any type), starting after the specified delay.
		/// This unnamed version passes createThread=true to the version taking that param. </summary>
		/// <param name="startupDelay"> number of milliseconds to sleep  before working the job queue. </param>
		/// <param name="backgroundMessageBroker">The broker which the JobProcessor belongs to.</param>
		public virtual void Initialize(MessageBrokerImpl backgroundMessageBroker, int startupDelay) {
			Initialize(backgroundMessageBroker, startupDelay, true);
		}

		/// <summary>
		/// Initialize thread, perhaps opening it(for use by Utc)
		/// </summary>
		public virtual void Initialize(MessageBrokerImpl backgroundMessageBroker, int startupDelay, bool createThread) {
			string oipBrokerId = backgroundMessageBroker.OipBrokerId;
			logger.Debug("Initializing JobProcessor for OipBroker " + oipBrokerId);
			mBackgroundMessageBroker = backgroundMessageBroker;

			// Queued jobs whose class name matches LogServerInfoJob are cleared before a fresh one
			// is registered and pushed.
			LogServerInfoJob job = new LogServerInfoJob();
			ClearJobsMatchingType(job);
			RegisterJobAndListener(job, new Externalapi.Listener.ApiCallEmptyListener());

			try {
				SpcfList<DeliveryJob> allDeliveryJobsForThisBroker = mPerMan.AllDeliveryJobsForThisBroker;
				// Each reloaded delivery job gets its own new logging listener. Registering it
				// also pushes the job back onto the queue.
				foreach (DeliveryJob existDelJob in allDeliveryJobsForThisBroker) {
					ISendMessagesListener sendListenerBh = new SendMessagesLoggingListener();
					RegisterJobAndListener(existDelJob, sendListenerBh);
				}
				logger.Debug("Loaded " + allDeliveryJobsForThisBroker.Size + " DeliveryJobs from PersistenceManager.");
			} catch (PersistenceRetrievalException e) {
				string msg = "Unable to load existing Jobs during JobProcessor creation. ";
				msg += "Previously queued jobs may take longer to complete, but ";
				msg += "processing will continue; ";
				msg += e.Message;
				logger.Info(msg, e);
			}

			// Now we create our bg thread
			if (createThread) {
				// The fixed prefix plus the OipFactory counter value makes up the worker thread's
				// name.
				string threadName = "OipBg-" + OipFactory.Next4DigIncrementValue;
				var oipJobWorker = new Msg.Job.MessagingJobWorker(backgroundMessageBroker, mPerMan, this, startupDelay);
				mWorkerThread = SpcfThread.CreateInstance(oipJobWorker);
				// Set as background thread so that the application can terminate.
				mWorkerThread.Background = true;
				mWorkerThread.Name = threadName;
				mWorkerThread.Start();
				mWorker = oipJobWorker;
				logger.Debug("Started background worker thread of name: " + mWorkerThread.Name);
			} else {
				logger.Debug("Initialized JobProcessor w/o starting a BG thread (as directed).");
			}
		}

		/// <summary>Deactivate the job processor. Note that this DOES shut down the BG thread.</summary>
		/// <param name="waitMillis"> number of millis to wait before returning. </param>
		/// <returns> the state of the worker thread at the time this method exited. </returns>
		public virtual SpcfThreadState Deinitialize(int waitMillis) {
			logger.Debug("BG thread deinitialize called");
			// The thread is null when Initialize ran with createThread false or never ran, and
			// null is then returned instead of a state.
			if (mWorkerThread != null) {
				logger.Debug("BG thread name: " + mWorkerThread.Name + "; waitMillis: " + waitMillis);
				mWorker.RequestShutdown();
				// Join waits at most waitMillis, so the thread may still be running when this
				// returns. Callers should check the returned state.
				mWorkerThread.Join(waitMillis);
				return mWorkerThread.ThreadState;
			} else {
				// No job worker thread to deinitialize.
				return null;
			}
		}

		public virtual IJobQueue JobQueue {
			get {
				return mJobQueue;
			}
		}

		public virtual void RegisterJobAndListener(AbstractJob job, IApiCallListener listener) {
			string mssg = "Registering job " + job.JobId + " (";
			mssg += SpcfClass.ClassNameForObject(job) + ") with listener";
			logger.Debug(mssg);

			// The map is keyed by the job object. With a null listener nothing is added, so any
			// listener already mapped stays in place.
			if (mListenerMap.GetItem(job) != null) {
				string msg = "Replacing Listener for JobId " + job.JobId + ".";
				logger.Trace(msg);
			}

			// The listener is mapped before the push so that it is already findable once the job
			// is on the queue.
			if (listener != null) {
				mListenerMap.Add(job, listener); // job, not jobId
			}

			mJobQueue.Push(job);

			// Acceptance is reported only after Push has returned, so a throwing Push sends no
			// accept notification.
			if (listener != null) {
				listener.NotifyApiCallAccepted();
			}
		}

		/// <summary>Find a listener for the given job, or else return a suitable Job default listener. </summary>
		/// <param name="job"> the job we are notifying the listener about. </param>
		/// <returns> the Listener associated with this Job (as registered); else a default    for that Job-type</returns>
		public virtual IApiCallListener FindListener(AbstractJob job) {

			logger.Debug("findListener looking for listener for Job " + job.JobId);
			// When no listener is mapped, the job's own DefaultListener is returned.
			if (mListenerMap.GetItem(job) == null) {
				logger.Debug("no listener found - returning the Job's default.");
				return job.DefaultListener;
			} else {
				logger.Debug("found listener; returning " + mListenerMap.GetItem(job).ToString());
				return (IApiCallListener)mListenerMap.GetItem(job);
			}
		}

		public virtual void RemoveListenerForJob(AbstractJob job) {
			// Nothing happens when no listener is mapped for the job.
			if (mListenerMap != null && mListenerMap.GetItem(job) != null) {
				mListenerMap.Remove(job);
				logger.Trace("Removed listener for AbstractJob " + job.JobId);
			}
		}

		/// <summary>
		/// Jobs are matched by the class name of the given instance, so the job here serves only as
		/// a type sample. The result is the count returned by the queue.
		/// </summary>
		public virtual int ClearJobsMatchingType(AbstractJob job) {
			string clsnam = SpcfClass.ClassNameForObject(job);
			return mJobQueue.ClearJobsOfType(clsnam);
		}

		/// <summary>Gets the complete DeliveryJob object for the specified Id, or null if none found.</summary>
		/// <param name="messageId"></param>
		/// <returns>Jobs</returns>
		public virtual DeliveryJob GetDeliveryJobForMessageId(string messageId) {
			// A null messageId is rejected before any lookup.
			SpcfParamValidator.CheckIsNotNull(messageId, "messageId");
			DeliveryJob retVal = null;

			try {
				retVal = mPerMan.GetDeliveryJobWithMessage(messageId);
			} catch (PersistenceRetrievalException e) {
				logger.Error("Unable to load Job from PerMan for messageId " + messageId, e);
			}

			if (retVal != null) {
				logger.Trace("Found delivery job (" + retVal.JobId + ") matching messageId " + messageId);
			} else {
				logger.Trace("No DeliveryJob found containing messageId " + messageId);
			}

			return retVal;
		}

		public override string ToString() {
			int l = mListenerMap.Size;
			// This text also appears after an initialization that created no thread.
			string tn = "NotYetInitialized";
			if (mWorkerThread != null) {
				tn = mWorkerThread.Name;
			}

			int q = mJobQueue.Size;

			string ret = "LMap=" + l + ";WorkTName=" + tn + ";QSize=" + q;
			return ret;
		}

		public virtual SpcfThread Utc_getWorkerThread() 
		{
			return mWorkerThread;
		}	
	}
}
