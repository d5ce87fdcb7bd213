/*
 * Collects the received messages of one GetMessages call in the order they were added, and reports
 * their count and ids.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>The messages one GetMessages call received.</summary>
    public class GetMessagesResponseImpl : IGetMessagesResponse {
        internal SpcfArrayList<ReceivedMessageImpl> mMessages = new SpcfArrayList<ReceivedMessageImpl>();

        public virtual void Add(ReceivedMessageImpl message) {
            mMessages.Add(message);
        }

        public virtual int MessageCount {
            // The count is read live from the list, so it grows with each Add.
            get { return mMessages.Size; }
        }

        public virtual SpcfList<ReceivedMessageImpl> ReceivedMessages {
            get { return mMessages; }
        }

        public override string ToString() {
            string ids = "";
            foreach (ReceivedMessageImpl message in mMessages) {
                ids += " " + message.MessageId;
            }
            // For messages a and b this gives "GetMessagesResponse[2: a b]"; with none,
            // "GetMessagesResponse[0:]".
            return "GetMessagesResponse[" + MessageCount + ":" + ids + "]";
        }
    }
}
