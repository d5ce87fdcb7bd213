namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Types {
    /// <summary>Delivery priority of a message; a name travels on the wire, DEFAULT as none.</summary>
    public enum PriorityEnum {
        DEFAULT,
        LOW,
        NORMAL,
        HIGH
    }
}
