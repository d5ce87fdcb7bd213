namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.DataTransfer {
    /// <summary>A download job described by the caller, to be added to an ITransferBroker.</summary>
    public interface INewDownloadJob {
    }
}
