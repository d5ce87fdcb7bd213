/*
 * Extends the common call listener with a notice for each channel being read and a final notice
 * that carries the response.
 */
namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener {
    /// <summary>Told how a GetMessagesJob goes.</summary>
    public interface IGetMessagesListener : IApiCallListener {
        void NotifyGettingMessagesForChannel(string channelName);
        void NotifyComplete(IGetMessagesResponse response);
    }
}
