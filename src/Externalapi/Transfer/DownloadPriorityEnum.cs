namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer {
    /// <summary>How urgently a download job is transferred; only FOREGROUND without the download service.</summary>
    public enum DownloadPriorityEnum {
        FOREGROUND,
        CRITICAL,
        HIGH,
        NORMAL,
        LOW
    }
}
