using Intuit.Spc.Foundations.Portability.Collections;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener {
    /// <summary>Told how a DeliveryJob goes.</summary>
    public interface ISendMessagesListener : IApiCallListener {
        void NotifyMessagesSent(object source, int messageCount);
        void NotifyComplete(SpcfList<IMessageResponse> responses);
        /// <summary>A cancel came after the messages were sent.</summary>
        void NotifyCancelIgnored(SpcfList<IMessageResponse> responses);
    }
}
