using System;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>Drops from the message history the ids the server no longer holds.</summary>
    [Serializable]
    public class PruneMessageHistoryJob : AbstractJob {
        internal int mHistorySizeThreshold;

        /// <param name="historySizeThreshold">only channels with more ids than this are pruned</param>
        public PruneMessageHistoryJob(int historySizeThreshold) {
            mHistorySizeThreshold = historySizeThreshold;
        }

        public virtual int HistorySizeThreshold {
            get { return mHistorySizeThreshold; }
        }
    }
}
