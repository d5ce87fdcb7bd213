/*
 * Wraps the id of a message the server took; the id is set once at construction and only read
 * afterwards.
 */
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>The server took the message of this id.</summary>
    public class MessageResponseImpl : IMessageResponse {
        internal string mMessageId;

        public MessageResponseImpl(string messageId) {
            mMessageId = messageId;
        }

        public virtual string MessageId {
            get { return mMessageId; }
        }
    }
}
