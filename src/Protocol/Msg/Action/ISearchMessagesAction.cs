namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action {
    /// <summary>Finds messages on the server.</summary>
    public interface ISearchMessagesAction : IMessagingAction {
    }
}
