using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener {
    /// <summary>Told how a background API call goes; answers whether it may go on.</summary>
    public interface IApiCallListener {
        void NotifyApiCallAccepted();
        void NotifyPercentComplete(int percent);
        bool CanContinue();
        void NotifyException(OipClientException e);
        void NotifyCancelAcknowledged();
    }
}
