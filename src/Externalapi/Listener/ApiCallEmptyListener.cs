/*
 * Implements both the send and the get listener interfaces with empty bodies. One instance can
 * therefore be passed to either kind of call when the caller does not need to follow its progress.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener {
    /// <summary>A listener that ignores every notification and always lets the call go on.</summary>
    public class ApiCallEmptyListener : ISendMessagesListener, IGetMessagesListener {
        public virtual void NotifyApiCallAccepted() {
        }

        public virtual void NotifyPercentComplete(int percent) {
        }

        public virtual bool CanContinue() {
            // Returning true means a job that polls CanContinue never sees a request to stop, so a
            // call is never cancelled through this listener.
            return true;
        }

        public virtual void NotifyException(OipClientException e) {
        }

        public virtual void NotifyCancelAcknowledged() {
        }

        public virtual void NotifyMessagesSent(object source, int messageCount) {
        }

        public virtual void NotifyComplete(SpcfList<IMessageResponse> responses) {
        }

        public virtual void NotifyCancelIgnored(SpcfList<IMessageResponse> responses) {
        }

        public virtual void NotifyGettingMessagesForChannel(string channelName) {
        }

        public virtual void NotifyComplete(IGetMessagesResponse response) {
        }
    }
}
