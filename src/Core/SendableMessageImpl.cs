using System;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>A message to send, or found on the server: id, payload, directives and the suspended flag.</summary>
    [Serializable]
    public class SendableMessageImpl : ISendableMessage {
        internal PayloadImpl mPayload;
        internal DeliveryDirectivesImpl mDirectives;
        internal bool mSuspended;

        public virtual string MessageId { get; set; }

        public virtual bool Suspended {
            set { mSuspended = value; }
        }

        public virtual bool IsSuspended() {
            return mSuspended;
        }

        /// <summary>Sets the payload; the wire always carries it UTF8Encoded, whatever encoding is named.</summary>
        public virtual void SetPayload(PayloadImpl payload, string encoding) {
            mPayload = payload;
        }

        public virtual PayloadImpl Payload {
            get { return mPayload; }
        }

        public virtual DeliveryDirectivesImpl DeliveryDirectives {
            set { mDirectives = value; }
            get { return mDirectives; }
        }

        public virtual DeliveryDirectivesImpl DeliveryDirectivesObject {
            set { mDirectives = value; }
        }
    }
}
