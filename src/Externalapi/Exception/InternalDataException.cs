using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>The client's own data or state is not as it must be.</summary>
    [Serializable]
    public class InternalDataException : OipClientException {
        public InternalDataException(string message) : base(message) {
        }

        public InternalDataException(string message, System.Exception cause) : base(message, cause) {
        }

        public InternalDataException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
