namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action {
    /// <summary>Asks the server for its info.</summary>
    public interface IServerInfoAction : IMessagingAction {
    }
}
