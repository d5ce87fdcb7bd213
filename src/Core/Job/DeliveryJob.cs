/*
 * Carries a list of messages to send and counts its send attempts. The client context is
 * NonSerialized, so a job read back from the store has it null. The messages and the attempt count
 * are saved with the job.
 */
using System;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>Sends messages to the server; kept in the store until it is done.</summary>
    [Serializable]
    public class DeliveryJob : AbstractJob {
        [NonSerialized]
        internal IClientContext mClientContext;
        internal SpcfList<ISendableMessage> mMessages;
        internal int mSendAttempts;

        public DeliveryJob(IClientContext clientContext, SpcfList<ISendableMessage> messages) {
            mClientContext = clientContext;
            mMessages = messages;
        }

        public virtual IClientContext ClientContext {
            get { return mClientContext; }
        }

        public virtual SpcfList<ISendableMessage> Messages {
            get { return mMessages; }
        }

        public virtual void AddSendAttempt() {
            // Only this method changes the count, one per call.
            mSendAttempts++;
        }
    }
}
