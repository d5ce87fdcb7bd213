namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action {
    /// <summary>One call to the OIP server, performed blocking; its result is read afterwards.</summary>
    public interface IMessagingAction {
        void Perform();
        object ResponseObject { get; }
    }
}
