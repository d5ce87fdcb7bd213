using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>The server could not serve the call for now; a retry may succeed.</summary>
    [Serializable]
    public class TransientMessagingException : OipClientException {
        public TransientMessagingException(string message) : base(message) {
        }

        public TransientMessagingException(string message, System.Exception cause) : base(message, cause) {
        }

        public TransientMessagingException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
