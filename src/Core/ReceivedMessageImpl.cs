/*
 * Holds a message received from the server: the id given to the constructor, exposed without a
 * setter, plus a payload and delivery description that are set afterwards.
 */
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>A message received from the server.</summary>
    public class ReceivedMessageImpl {
        internal string mMessageId;

        public ReceivedMessageImpl(string messageId) {
            mMessageId = messageId;
        }

        public virtual string MessageId {
            get { return mMessageId; }
        }

        public virtual PayloadImpl Payload { get; set; }

        public virtual IDeliveryDescription DeliveryDescription { get; set; }
    }
}
