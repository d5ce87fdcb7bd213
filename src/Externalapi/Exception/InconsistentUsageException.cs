using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>The API was used in a way its current state does not allow.</summary>
    [Serializable]
    public class InconsistentUsageException : OipClientException {
        public InconsistentUsageException(string message) : base(message) {
        }

        public InconsistentUsageException(string message, System.Exception cause) : base(message, cause) {
        }

        public InconsistentUsageException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
