namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer {
    /// <summary>The state of one file of a download job.</summary>
    public enum DownloadFileStateEnum {
        OK,
        COMMUNICATION_ERROR,
        PROXY_ERROR,
        PASSPORT_ERROR,
        CONTENT_ERROR,
        GENERAL_ERROR
    }
}
