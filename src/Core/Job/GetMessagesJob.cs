using System;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>Receives the messages of some channels from the server.</summary>
    [Serializable]
    public class GetMessagesJob : AbstractJob {
        [NonSerialized]
        internal IClientContext mClientContext;
        internal SpcfList<IChannelMessagesRequest> mChannelRequests;
        internal int mLimit;
        internal bool mTwoPhaseDelivery;

        /// <param name="limit">at most this many messages a channel; 0 for all</param>
        /// <param name="twoPhaseDelivery">false: the server forgets what it hands out</param>
        public GetMessagesJob(IClientContext clientContext, SpcfList<IChannelMessagesRequest> channelRequests,
            int limit, bool twoPhaseDelivery) {
            mClientContext = clientContext;
            mChannelRequests = channelRequests;
            mLimit = limit;
            mTwoPhaseDelivery = twoPhaseDelivery;
        }

        public virtual IClientContext ClientContext {
            get { return mClientContext; }
        }

        public virtual SpcfList<IChannelMessagesRequest> ChannelRequests {
            get { return mChannelRequests; }
        }

        public virtual int Limit {
            get { return mLimit; }
        }

        public virtual bool IsTwoPhaseDelivery() {
            return mTwoPhaseDelivery;
        }
    }
}
