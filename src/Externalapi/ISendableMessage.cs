namespace Intuit.Spc.Oip.Messaging.Client.Externalapi {
    /// <summary>A message to send to, or found on, the server.</summary>
    public interface ISendableMessage {
        string MessageId { get; }
    }
}
