namespace Intuit.Spc.Oip.Messaging.Client.Externalapi {
    /// <summary>Asks for the messages of one channel.</summary>
    public interface IChannelMessagesRequest {
        string ChannelName { get; }
    }
}
