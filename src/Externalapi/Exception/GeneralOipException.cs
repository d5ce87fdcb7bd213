/*
 * A catch-all server error, thrown with a message and optionally the exception that caused it; it
 * adds no state beyond what OipClientException carries.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>A server error that no more specific exception describes.</summary>
    [Serializable]
    public class GeneralOipException : OipClientException {
        public GeneralOipException(string message) : base(message) {
        }

        public GeneralOipException(string message, System.Exception cause) : base(message, cause) {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization.
        /// </summary>
        public GeneralOipException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
