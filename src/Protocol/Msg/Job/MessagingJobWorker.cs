using System;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Portability.Threading;
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Core.Tls;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Job;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Job
{
    /// <summary>
    /// Job Processing thread section
    /// Use to be Job Processing section. Is now a background (async)
    /// task.
    /// </summary>
    public class MessagingJobWorker : ISpcfRunnable
    {

        private static readonly SpcfLogger logger
            = SpcfLogManager.GetLogger(typeof(MessagingJobWorker));

        /**
         * Sleep this many millis between wakes (when NOT idle)
         */
        public static int sThreadSleepTimeMillis = 3000;

        /**
         * Sleep this many millis between wakes (when idle)
         */
        public static int sThreadSleepTimeMillisNoNetwork = 30000;

        /**
         * After this many seconds, the worker thread should call ping to ensure
         * still registered with the service.
         */
        public static int sPingBrokerFrequencySeconds = 300;

        /**
         * Internal job for representing the job currently being worked on. Kept
         * reference to for the purpose of internal state visibility for external
         * purposes.
         */
        internal AbstractJob mJob = null;

        /**
         * Reference to PersistentManager. Final
         */
        internal PersistenceManager mPerMan = null;

        /**
         * Reference to MessageBroker object. Final
         */
        internal MessageBrokerImpl mMessageBroker = null;

        /**
         * Total number of times worker thread has been awake
         */
        internal int mWakeCount = 0;

        /**
         * Reference to JobProcessor object. Final.
         */
        internal JobProcessor mJobProcessor = null;

        /**
         * Whether or not a shutdown of this object and internal job worker
         * thread has been requested. If a shutdown has been requested, the
         * thread will complete as soon as possible.
         */
        internal volatile bool mShutdownRequested = false;

        /**
         * Whether or not to delay the initial run of the job worker by this
         * number of millis.
         */
        internal int mStartupDelayMillis = 0;

        /**
         * Keep track of whether or not we detect the network is reachable. If
         * we have determined it is not reachable, we want to back off this
         * thread. We can start with the assumption that the network is
         * reachable and detect its lack of existence sometime later.
         */
        internal bool mNetworkAvailable = true;

        /**
         * the last time we pinged the broker.
         * init to 'now'
         */
        internal SpcfCalendar mLastPingTime = SpcfCalendar.Now;

        /**
         * ISpcfRunnable implementation of a job worker thread. It is expected that
         * Run() be run by its own thread.
         * 
         * @param broker MessageBroker to use for processing job.
         * @param perMan PersistenceManageObject to use
         * @param jp JobProcessor to interact with
         * @param delayMillis The amount of time in millis to wait prior to running this thread.
         */
        public MessagingJobWorker(MessageBrokerImpl messageBroker,
            PersistenceManager perMan,
            JobProcessor jp,
            int delayMillis)
            : base()
        {
            mPerMan = perMan;
            mMessageBroker = messageBroker;
            mJobProcessor = jp;
            // A zero or negative delay leaves mStartupDelayMillis at 0, so Run starts without
            // sleeping.
            if (delayMillis > 0)
            {
                mStartupDelayMillis = delayMillis;
            }
        }

        /**
         * ISpcfRunnable `run' Method. This is the foreground thread. Clients
         * should call RequestShutdown to end this thread.
         */
        public virtual void Run()
        {
            // The file lock manager is kept per thread under the storage directory's PDir key, so
            // it is installed only if this thread has none yet.
            if (ThreadLocalStore.Get(mPerMan.PDir) == null)
            {
                string sDir = mPerMan.StorageDirectory;
                ThreadLocalStore.Put(mPerMan.PDir, FileLockManager.Instance(sDir));
            }
            if (mStartupDelayMillis > 0)
            {
                // The startup delay applies once, before the first wake, never between iterations.
                SpcfThread.Sleep(mStartupDelayMillis);
            }
            // The flag is read only here, so a RequestShutdown during a sleep takes effect after
            // that sleep ends: up to 3 s normally, 30 s after an error or without network.
            while (!mShutdownRequested)
            {
                // -1 means no error this iteration. Any other value is an error back-off, and it
                // is slept even if shutdown was requested meanwhile.
                int sleepTimer = -1;
                try
                {
                    mWakeCount++;
                    // Traces only every 20th wake; at 3 s per wake that is about once a minute.
                    if ((mWakeCount % 20) == 0)
                    {
                        logger.Trace("MessagingJobWorker - wake");
                    }
                    // Is it time to call ping() to make sure service still registered to us?
                    DoPingIsAlive();

                    DoWakeWork();
                    if ((mWakeCount % 20) == 0)
                    {
                        logger.Trace("MessagingJobWorker - sleep");
                    }
                }
                catch (NetworkCommunicationException)
                {
                    // Probably a lack of connectivity... sleep a bit, retry again.
                    sleepTimer = sThreadSleepTimeMillisNoNetwork;
                }
                catch (SpcfThreadInterruptedException)
                {
                    mShutdownRequested = true;
                    logger.Debug("run method terminating from SpcfThreadInterruptedException (normal)");
                    // Interruption ends the thread at once, so the closing debug log at the end of
                    // Run is not written.
                    return;
                }
                catch (Exception ex)
                {
                    string sMsg = "Unexpected general exception in BG Thread - a Job may ";
                    sMsg += "theoretically be lost. Forcing thread to sleep before resuming ";
                    sMsg += "background Job processing.";
                    logger.Error(sMsg + ex.Message, ex);
                    // The loop keeps running after any other exception. A job popped before the
                    // failure is not requeued by this handler.
                    sleepTimer = sThreadSleepTimeMillisNoNetwork;
                }
                try
                {
                    if (sleepTimer != -1)
                    {
                        SpcfThread.Sleep(sleepTimer);
                    }
                    else if (!mShutdownRequested)
                    {
                        if (mNetworkAvailable)
                        {
                            // mNetworkAvailable is only updated when a job is queued, so with an
                            // empty queue the last known state keeps choosing the interval.
                            SpcfThread.Sleep(sThreadSleepTimeMillis);
                        }
                        else
                        {
                            // Back off if we detect no network connectivity
                            SpcfThread.Sleep(sThreadSleepTimeMillisNoNetwork);
                        }
                    }
                }
                catch (SpcfThreadInterruptedException)
                {
                    mShutdownRequested = true;
                    logger.Debug("run method terminating from SpcfThreadInterruptException (normal)");
                    return;
                }
            }
            logger.Debug("BG Thread is finished. Shutdown requested = " + mShutdownRequested);
        }

        /**
         * Called to request the background thread cleanly shutdown.
         */
        public virtual void RequestShutdown()
        {
            // Only sets the flag and does not interrupt a sleeping thread. volatile makes the
            // write visible to the worker thread.
            mShutdownRequested = true;
        }

        /**
         * Called during every iteration of the Run method to determine if the
         * broker should be pinged.
         */
        protected virtual void DoPingIsAlive()
        {
            // Determine how long its been since we last sent a ping.
            SpcfCalendar timeForPingCalendar = SpcfCalendar.Now;
            // The threshold is now minus the ping interval. With 300 s, a last ping 299 s ago is
            // not before the threshold and no ping is sent; one 301 s ago is. Since mLastPingTime
            // starts at construction time, the first ping comes about 300 s after the worker is
            // built, not at startup.
            timeForPingCalendar.AddSeconds(-1 * sPingBrokerFrequencySeconds);

            // If its been long enough, send a ping!
            if (mLastPingTime.Before(timeForPingCalendar))
            {
                try
                {
                    mMessageBroker.Ping();
                    // Updated only after a successful ping, so a failed ping is retried on the
                    // next wake, about 3 s later.
                    mLastPingTime = SpcfCalendar.Now;
                }
                catch (PersistenceStorageException pex)
                {
                    // Only persistence failures are absorbed here. Any other exception from Ping
                    // propagates to Run and skips DoWakeWork for that wake.
                    string sMsg = "Unable to ping() MessageBrokerImpl from background thread. ";
                    sMsg += "This is not fatal, but has a potentially adverse effect on background ";
                    sMsg += "thread processing.";
                    logger.Warn(sMsg, pex);
                }
            }
        }

        /**
         * Called during every iteration of the Run method to determine if there
         * is a new Job to work on.
         * 
         * @throws NetworkCommunicationException
         *             Thrown if network connectivity was lost and we should
         *             appropriately back off.
         */
        protected virtual void DoWakeWork()
        {
            // Peek before the network check keeps the job queued while the network is down. The
            // job is popped only once the broker reports connectivity, and mNetworkAvailable then
            // makes Run use the 30 s back-off instead of the 3 s wake interval.
            if (mJobProcessor.JobQueue.Peek() != null)
            {
                if (!mMessageBroker.IsNetworkAvailable())
                {
                    logger.Trace("No network connection available to handle job - Worker sleeping");
                    mNetworkAvailable = false;
                    return;
                }

                mNetworkAvailable = true;

                AbstractJob job = mJobProcessor.JobQueue.Pop();
                logger.Debug("Picked up job " + job.JobId + " ("
                    + job.ToString() + ") for processing.");
                // The listener is looked up before the try so the requeue handlers below can
                // register the job again with the same listener.
                IApiCallListener smListener = mJobProcessor.FindListener(job);
                try
                {
                    if (job is DeliveryJob)
                    {
                        DeliveryJob dj = (DeliveryJob)job;
                        // The listener must implement the interface matching the job type.
                        // Otherwise the cast throws InvalidCastException, which none of the
                        // handlers below catch, so it ends in Run's general handler without a
                        // requeue.
                        ProcessDeliveryJob(dj, (ISendMessagesListener)smListener);
                    }
                    else if (job is GetMessagesJob)
                    {
                        GetMessagesJob gj = (GetMessagesJob)job;
                        ProcessGetMessagesJob(gj, (IGetMessagesListener)smListener);
                    }
                    else if (job is UnitTestingJob)
                    {
                        logger.Debug("doWakeWork; processing UnitTestingJob");
                        smListener.NotifyPercentComplete(100);
                    }
                    else if (job is LogServerInfoJob)
                    {
                        LogServerInfoJob lj = (LogServerInfoJob)job;
                        ProcessLogServerInfoJob(lj);
                        smListener.NotifyPercentComplete(100);
                    }
                    else if (job is PruneMessageHistoryJob)
                    {
                        PruneMessageHistoryJob pj = (PruneMessageHistoryJob)job;
                        ProcessPruneMessageHistory(pj);
                        smListener.NotifyPercentComplete(100);
                    }
                    else
                    {
                        logger.Warn("MessagingJobWorker received unknown Job type: " + job.ToString());
                        if (smListener.CanContinue())
                        {
                            string sMsg = "InternalError: job type not reconized.";
                            smListener.NotifyException(new OipClientException(sMsg));
                        }
                        // An unknown job type is reported once and dropped; returning here skips
                        // the completion log below.
                        JobProcessorObject.RemoveListenerForJob(job);
                        return;
                    }
                    //assume processing was successful if made it here
                    JobProcessorObject.RemoveListenerForJob(job);
                    // Reached for every handled type, including those whose processing swallowed
                    // its own error. The listener is detached whether or not the work succeeded.
                    logger.Debug("Processing for job " + job.JobId + " complete.");
                }
                catch (AsyncInterruptException)
                {
                    // The job goes back on the queue with its listener and nothing is rethrown, so
                    // Run keeps the normal wake interval.
                    logger.Debug("doWakeWork; job was interrupted before finishing, putting back on queue");
                    mJobProcessor.RegisterJobAndListener(job, smListener);
                }
                catch (NetworkCommunicationException nex)
                {
                    //don't notify a listener here ... this can be used by a hundreds of jobs of all types
                    //and is not specific to any job
                    string sMsg = "Putting job " + job.JobId + " job back on queue: ";
                    sMsg += "ServerComm unavailable: " + nex.Message;
                    logger.Debug(sMsg);
                    // The job is requeued first and then the exception is rethrown, so Run sleeps
                    // the no-network interval before the job is tried again. No listener is
                    // notified.
                    mJobProcessor.RegisterJobAndListener(job, smListener);
                    throw;
                }
                catch (OipClientException ex)
                {
                    logger.Info("BG Thread unable to finish job " + job.JobId + ": " + ex.Message);
                    logger.Info("Additional Exception details for job " + job.JobId + ": ", ex);
                    if (smListener.CanContinue())
                    {
                        smListener.NotifyException(ex);
                    }
                    JobProcessorObject.RemoveListenerForJob(job);
                }
                catch (SpcfApplicationException sae)
                {
                    // these are programming errors
                    logger.Error("BG Thread unable to finish Job " + job.JobId + "; ", sae);
                    OipClientException ocEx
                            = new OipClientException(sae.Message, sae);
                    // Only this path marks the job "error"; the OipClientException path leaves
                    // JobStatus as it was.
                    job.JobStatus = "error";
                    if (smListener.CanContinue())
                    {
                        smListener.NotifyException(ocEx);
                    }
                    JobProcessorObject.RemoveListenerForJob(job);
                }
            }
        }
        /**
         * Called on wake by worker thread to handle sending the given DeliveryJob.
         * @throws OIPClientException 
         */
        internal virtual void ProcessDeliveryJob(DeliveryJob deliveryJob, ISendMessagesListener smListener)
        {
            // Counted before the cancel check, so an attempt that only acknowledges a cancel still
            // adds to the send count.
            deliveryJob.AddSendAttempt();

            if (!smListener.CanContinue())
            {
                logger.Trace("doWakeWork; DeliveryJob cancelled while on queue, acknowledging cancel");
                deliveryJob.JobStatus = "cancelled";
                //store this update for future debugging/monitoring
                PersistenceManagerObject.StoreDeliveryJob(deliveryJob);
                // The cancelled status is stored before the job is deleted from persistence.
                // DoWakeWork also calls RemoveListenerForJob after this returns.
                smListener.NotifyCancelAcknowledged();

                RemoveDeliveryJobFromPerMan(mPerMan, deliveryJob);
                JobProcessorObject.RemoveListenerForJob(deliveryJob);
                return;
            }
            SpcfList<IMessageResponse> mgr = DoWorkDeliveryJob(deliveryJob, smListener);
            if (smListener.CanContinue())
            {
                logger.Trace("doWakeWork; messages sent, notifying listener complete");
                smListener.NotifyComplete(mgr);
                deliveryJob.JobStatus = "complete";
            }
            else
            {
                // A null result means DoWorkDeliveryJob saw the cancel before or during sending. A
                // non-null one means the messages were already sent, so the cancel can only be
                // ignored and the job counts as complete.
                if (mgr != null)
                {
                    logger.Trace("doWakeWork; messages already sent, but cancel requested");
                    smListener.NotifyCancelIgnored(mgr);
                    deliveryJob.JobStatus = "complete";
                }
                else
                {
                    logger.Trace("doWakeWork; messages not yet and cancel requested");
                    smListener.NotifyCancelAcknowledged();
                    deliveryJob.JobStatus = "cancelled";
                }
            }
            // The persisted job is deleted on every path that reaches here; if DoWorkDeliveryJob
            // throws, it stays in persistent storage.
            RemoveDeliveryJobFromPerMan(mPerMan, deliveryJob);
        }

        /**
         * Main DeliveryJob processing method.
         * @throws OIPClientException 
         */
        internal virtual SpcfList<IMessageResponse> DoWorkDeliveryJob(DeliveryJob job,
            ISendMessagesListener listener)
        {
            BundleImpl bundle = new BundleImpl();
            foreach (ISendableMessage msgOrg in job.Messages)
            {
                // Every message in the job must be a SendableMessageImpl. This cast is outside the
                // try, so a failure here is not wrapped in OipClientException.
                SendableMessageImpl msg = (SendableMessageImpl)msgOrg;
                bundle.Add(msg, msg.DeliveryDirectives);
            }
            IClientContext cc = job.ClientContext;
            SpcfList<IMessageResponse> mgr = null;
            try
            {
                // Checked after building the bundle: a cancel returns null without contacting the
                // broker.
                if (!listener.CanContinue())
                {
                    return null;
                }
                logger.Debug("doWorkDeliveryJob: sending call to MessageBroker");

                // MessageBroker -> SendReceiveMessages 
                mgr = mMessageBroker.SendReceiveMessages(listener, cc, bundle);

                logger.Debug("doWorkDeliveryJob: received response from MessageBroker");
                if (listener.CanContinue())
                {
                    listener.NotifyMessagesSent(null, mgr.Size);
                    listener.NotifyPercentComplete(100);
                }
            }
            catch (TransientMessagingException te)
            {
                string sMsg = "DeliveryJob attempt returns transient ex.";
                logger.Debug(sMsg, te);
                // A transient failure is rethrown only while the listener can continue. After a
                // cancel it becomes a null result, which ProcessDeliveryJob reports as cancel
                // acknowledged.
                if (listener.CanContinue())
                {
                    throw;
                }
                return null;
            }
            catch (OipClientException)
            {
                // OipClientException subtypes pass through unchanged; only other exceptions are
                // wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException)
                {
                    // A NullReferenceException gets a fixed message and every other exception
                    // keeps its own, so anything not handled above leaves as OipClientException.
                    throw new OipClientException("NullPointerException", ex);
                }
                throw new OipClientException(ex.Message, ex);
            }
            return mgr;
        }

        internal virtual void ProcessGetMessagesJob(GetMessagesJob getMsgJob,
            IGetMessagesListener listener)
        {
            if (!listener.CanContinue())
            {
                logger.Trace("doWakeWork; GetMessagesJob cancelled while on queue, acknowledging cancel");
                getMsgJob.JobStatus = "cancelled";
                listener.NotifyCancelAcknowledged();
                JobProcessorObject.RemoveListenerForJob(getMsgJob);
                return;
            }
            IGetMessagesResponse getMgr = DoWorkGetMessagesJob(getMsgJob, listener);
            // The response is read before any cancel check, so DoWorkGetMessagesJob is expected to
            // return a non-null response here.
            logger.Debug("doWakeWork; " + getMgr.MessageCount + " messages received");
            if (listener.CanContinue())
            {
                logger.Trace("doWakeWork; notifying listener job is complete");
                getMsgJob.JobStatus = "complete";
                listener.NotifyComplete(getMgr);
            }
            else
            {
                logger.Debug("doWakeWork; GetMessagesJob canceled, rolling back MHL");
                // Messages already fetched are rolled back before the cancel is acknowledged. If
                // the rollback throws InternalDataException, NotifyCancelAcknowledged is not
                // called and the exception reaches DoWakeWork.
                DoRollbackGetMessages(mMessageBroker, getMgr);
                getMsgJob.JobStatus = "cancelled";
                listener.NotifyCancelAcknowledged();
            }
        }

        ///<summary>
        ///Called on wake by worker thread to handle processing 
        ///GetMessagesJob currently available in job.
        ///Throws OIPClientException 
        ///</summary>
        internal virtual IGetMessagesResponse DoWorkGetMessagesJob(GetMessagesJob job,
            IGetMessagesListener listener)
        {
            IClientContext cc = job.ClientContext;
            SpcfList<IChannelMessagesRequest> crs = job.ChannelRequests;
            int limit = job.Limit;
            IGetMessagesResponse output = null;
            try
            {
                foreach (IChannelMessagesRequest cr in crs)
                {
                    listener.NotifyGettingMessagesForChannel(cr.ChannelName);
                }
                // Checked after the channel notifications, so the listener hears every channel
                // name before the job is stopped.
                if (!listener.CanContinue())
                {
                    throw new AsyncInterruptException();
                }

                // send the request
                output = mMessageBroker.GetMessages(listener, cc,
                        crs, limit, job.IsTwoPhaseDelivery());

                logger.Debug("doWorkGetMessagesJob: returned from MessageBroker");

                if (listener.CanContinue())
                {
                    listener.NotifyPercentComplete(100);
                }
            }
            catch (NetworkUnavailableException)
            {
                // Let bg thread get this and decide what to do
                // with it (temporarily unavailable network = bad!)
                throw;
            }
            catch (OipClientException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException)
                {
                    throw new OipClientException("NullPointerException", ex);
                }
                throw new OipClientException(ex.Message, ex);
            }
            return output;
        }

        /**
         * Called on wake by worker thread to logging server info response
         * data to logger
         */
        internal virtual void ProcessLogServerInfoJob(LogServerInfoJob job)
        {
            SpcfMap<string, string> results = null;
            try
            {
                results = mMessageBroker.LoadServerInfo();
                if (results != null)
                {
                    logger.Debug("ServerInfo Data Contains (requested "
                        + job.QueueDate + "):");
                    foreach (string s in results.KeyList)
                    {
                        logger.Debug("  " + s + ": " + results.GetItem(s));
                    }
                }
                // Set only when LoadServerInfo returns without throwing, including when it returns
                // null.
                job.JobStatus = "complete";
            }
            // Message broker throws both exceptions below;
            // we just need to log it
            catch (NetworkUnavailableException)
            {
                // Nothing else to do but wait for the network to come back up
                throw;
            }
            catch (OipClientException oce)
            {
                string sMsg = "Unable to process LogServerInfoJob. Logging error and taking job off queue.";
                // Swallowed so DoWakeWork still reports 100 percent and detaches the listener. The
                // job is not retried and JobStatus is left as it was.
                logger.Warn(sMsg, oce);
                //Do not retry, do not set any sort of error status, just throw it away
            }
        }

        /**
         * Removes the given DeliveryJob from persistent storage.
         * @param pm
         * @param job
         */
        internal virtual void RemoveDeliveryJobFromPerMan(PersistenceManager pm,
            DeliveryJob job)
        {
            try
            {
                logger.Debug("Removing DeliveryJob " + job.JobId + " from per store");
                pm.DeleteDeliveryJob(job);
                logger.Trace("Delivery Job " + job.JobId + " removed from per store");
            }
            catch (OIPClientPersistenceException)
            {
                // the job still processed sucessfully, so don't wrap it in a ocException
                string sMsg = "Unable to remove DeliveryJob " + job.JobId;
                sMsg += " from persistent storage, though job completed.";
                // Only logged. The caller continues, and in ProcessDeliveryJob the listener has
                // already been told the outcome.
                logger.Error(sMsg);
            }
        }

        /**
         * Rollback uncommitted message transaction  after cancelJob() or
         * close() have been used to terminate a task while it is in process.
         * 
         * @param broker
         * @param gmr
         * @throws InternalDataException
         */
        internal virtual void DoRollbackGetMessages(IMessageBroker broker,
            IGetMessagesResponse response)
        {
            logger.Debug("Rolling back IGetMessagesResponse (" + response.MessageCount + " msgs)");
            int purgeCount = -1;
            try
            {
                purgeCount = broker.ClearMessageHistory(response);
                logger.Info("Rolled back " + purgeCount + " msgs for JobWorker cancel request.");
            }
            catch (OipClientException ocEx)
            {
                // The user will not know this failed.
                string sMsg = "Unable to rollback GetMessages request for response. Message(s) ";
                sMsg += "have been lost and will not be delivered. IGetMessagesResponse: ";
                sMsg += response.ToString();
                logger.Error(sMsg, ocEx);
                // Rethrown as InternalDataException after logging, so the cancel path in
                // ProcessGetMessagesJob stops here.
                throw new InternalDataException(sMsg, ocEx);
            }
        }

        /// <summary>
        /// Prune the message history through the message broker.
        /// </summary>
        private void ProcessPruneMessageHistory(PruneMessageHistoryJob job)
        {
            try
            {
                mMessageBroker.PruneMessageHistory(job);
            }
            catch (NetworkUnavailableException ex)
            {
                logger.Debug("NetworkUnavailableException in processPruneMessageHistory: " + ex.Message);
                // Nothing to do but wait
                throw;
            }
            catch (OipClientException oipe)
            {
                // Swallowed as in the LogServerInfoJob case; the listener still receives 100
                // percent complete.
                logger.Debug("OipClientException in processPruneMessageHistory: " + oipe.Message);
            }
        }

        /**
         * Makes removeDeliveryJobFromPerMan method available to unit tests.
         */
        public virtual void Utc_removeDeliveryJobFromPerMan(PersistenceManager pm,
            DeliveryJob job)
        {
            RemoveDeliveryJobFromPerMan(pm, job);
        }

        /**
         * Makes doPingIsAlive method available to unit tests.
         */
        public virtual void Utc_doPingIsAlive()
        {
            DoPingIsAlive();
        }

        //=============================================================
        // Get methods
        //=============================================================

        ///<summary>
        ///MessageBroker Object
        ///</summary>
        public virtual MessageBrokerImpl MessageBroker
        {
            get
            {
                return mMessageBroker;
            }
        }

        ///<summary>
        ///PersistenceManager Object
        ///</summary>
        public virtual PersistenceManager PersistenceManagerObject
        {
            get
            {
                return mPerMan;
            }
        }

        ///<summary>
        ///JobProcessor Object
        ///</summary>
        public virtual JobProcessor JobProcessorObject
        {
            get
            {
                return mJobProcessor;
            }
        }

        //=============================================================
        // Utility methods needed by unit tests.
        //=============================================================

        /**
         * Used by unit tests to shorten how long various sleep operations take
         * (when they're supposed to be asleep - but activities they would be
         * monitoring aren't affected) .
         */
        public static void Utc_setTimingForUnitTests()
        {
            // These statics are shared by every worker in the process and read on each iteration,
            // so a change also affects workers already running. Only the wake interval differs
            // from the defaults; the other two are set to their default values.
            sThreadSleepTimeMillis = 1000; //1 second
            sThreadSleepTimeMillisNoNetwork = 30000; //30 seconds
            sPingBrokerFrequencySeconds = 300; //5 minutes
        }

        /**
         * Used by unit tests to set the sleep operations timings back to normal.
         */
        public static void Utc_setTimingForStandardBehavior()
        {
            // Restores only the wake interval, since Utc_setTimingForUnitTests sets the other two
            // timings to their defaults anyway.
            sThreadSleepTimeMillis = 3000;
        }
    }//end of class
}//end of namespace
