namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer {
    /// <summary>Error codes of a file downloaded without the download service.</summary>
    public enum DownloadFileErrorEnum {
        NONE,
        FILE_NOT_FOUND,
        SYSTEM_ERROR
    }
}
