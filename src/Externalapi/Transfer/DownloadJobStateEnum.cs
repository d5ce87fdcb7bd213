/*
 * Every state a download job can report; DownloadJobImpl.IsCompleted treats only COMPLETED and
 * READY_FOR_READ as finished.
 */
namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer {
    /// <summary>The states of a download job.</summary>
    public enum DownloadJobStateEnum {
        NEW,
        QUEUED,
        SUSPENDED,
        SUSPENDED_USER,
        TRANSFERRING,
        INPROGRESS,
        IN_PROGRESS,
        COMPLETED,
        READY_FOR_READ,
        CANCELLED,
        FINAL_ERROR,
        UNKNOWN
    }
}
