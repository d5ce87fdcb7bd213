namespace Intuit.Spc.Oip.Messaging.Client.Externalapi {
    /// <summary>The server's answer for one message sent.</summary>
    public interface IMessageResponse {
        string MessageId { get; }
    }
}
