namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Types {
    /// <summary>The state of a message on the server; the names travel on the wire.</summary>
    public enum MessageStatusEnum {
        STATUS_DO_NOT_EXIST,
        STATUS_PENDING,
        STATUS_SUSPENDED,
        STATUS_COMPLETE
    }
}
