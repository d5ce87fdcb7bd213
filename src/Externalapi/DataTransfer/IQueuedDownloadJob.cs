namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.DataTransfer {
    /// <summary>A download job an ITransferBroker holds.</summary>
    public interface IQueuedDownloadJob {
        string ID { get; }
    }
}
