namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Criteria {
    /// <summary>The conditions a message search looks for.</summary>
    public interface ICriteria {
    }
}
