/*
 * Declares how download jobs are queued and then controlled by id: suspended, resumed, cancelled,
 * finalized, re-prioritized, given a new timeout, or looked up. AddJob takes a new job and returns
 * the queued form, whose ID the other calls use.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.DataTransfer {
    /// <summary>Downloads files in the background, through the download service where there is one.</summary>
    public interface ITransferBroker {
        IQueuedDownloadJob AddJob(INewDownloadJob job);
        void SuspendJob(string jobID);
        void CancelJob(string jobID);
        void ResumeJob(string jobID);
        void FinalizeJob(string jobID);
        void CancelAllJobs();
        IQueuedDownloadJob GetJobByID(string jobID);
        void AdjustJobNoProgressTimeout(string jobId, int newTimeout);
        void AdjustJobPriority(string jobID, DownloadPriorityEnum priority);
        void PromoteJobPriority(string jobID);
        void DemoteJobPriority(string jobID);
        bool UsingDownloadService();
        SpcfList<object> Jobs { get; }
    }
}
