namespace Intuit.Spc.Oip.Messaging.Client.Externalapi {
    /// <summary>Sends and receives messages for one OipBroker.</summary>
    public interface IMessageBroker {
        /// <summary>Forgets the received messages of the response, so they are delivered again.</summary>
        /// <returns>how many message ids were forgotten</returns>
        int ClearMessageHistory(IGetMessagesResponse response);
    }
}
