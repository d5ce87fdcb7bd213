using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>A background job was interrupted before it finished; it goes back on the queue.</summary>
    [Serializable]
    public class AsyncInterruptException : OipClientException {
        public AsyncInterruptException() : base("The job was interrupted before it finished.") {
        }

        public AsyncInterruptException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
