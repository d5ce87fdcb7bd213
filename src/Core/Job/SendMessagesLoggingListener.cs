/*
 * Turns every delivery callback into a log line and never asks a job to stop. Acceptance and
 * progress go to debug, and results and cancels go to info. Failures go to warn with the exception
 * attached.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>Logs how a DeliveryJob goes; listens to the jobs reloaded from the store.</summary>
    public class SendMessagesLoggingListener : ISendMessagesListener {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(SendMessagesLoggingListener));

        public virtual void NotifyApiCallAccepted() {
            logger.Debug("DeliveryJob accepted.");
        }

        public virtual void NotifyPercentComplete(int percent) {
            logger.Debug("DeliveryJob " + percent + "% complete.");
        }

        /// <summary>
        /// Always returns true; the listener holds no state that could decide otherwise.
        /// </summary>
        public virtual bool CanContinue() {
            return true;
        }

        public virtual void NotifyException(OipClientException e) {
            logger.Warn("DeliveryJob failed: " + e.Message, e);
        }

        public virtual void NotifyCancelAcknowledged() {
            logger.Info("DeliveryJob cancelled.");
        }

        /// <summary>
        /// The source is ignored; only the count is logged.
        /// </summary>
        public virtual void NotifyMessagesSent(object source, int messageCount) {
            logger.Info("DeliveryJob sent " + messageCount + " messages.");
        }

        public virtual void NotifyComplete(SpcfList<IMessageResponse> responses) {
            logger.Info("DeliveryJob complete: " + responses.Size + " responses.");
        }

        public virtual void NotifyCancelIgnored(SpcfList<IMessageResponse> responses) {
            // Gets the responses of messages already sent when the cancel arrived.
            logger.Info("DeliveryJob cancel came too late: " + responses.Size + " messages were sent.");
        }
    }
}
