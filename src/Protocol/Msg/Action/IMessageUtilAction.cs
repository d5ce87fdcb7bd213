namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action {
    /// <summary>Suspends, transitions, prunes or asks the state of messages on the server.</summary>
    public interface IMessageUtilAction : IMessagingAction {
    }
}
