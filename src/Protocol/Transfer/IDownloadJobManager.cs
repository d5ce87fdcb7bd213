/*
 * A job is handed over once as a DownloadJobImpl and from then on is controlled and looked up only
 * through its string ID.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer {
    /// <summary>Runs download jobs: through the download service, or directly over HTTP.</summary>
    public interface IDownloadJobManager {
        void DeInitialize();
        void AddJob(DownloadJobImpl job);
        void UpdateJobTimeout(string jobID, int newTimeout);
        void UpdatePriority(string jobID, DownloadPriorityEnum priority);
        DownloadJobImpl GetJobByID(string jobID);
        void SuspendJob(string jobID);
        void CancelJob(string jobID);
        void ResumeJob(string jobID);
        void FinalizeJob(string jobID);
        /// <summary>
        /// Jobs is typed as a list of object, so each entry needs a cast before use.
        /// </summary>
        SpcfArrayList<object> Jobs { get; }
    }
}
