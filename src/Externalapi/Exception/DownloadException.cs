/*
 * Base exception for download job failures; InvalidDownloadPriorityException derives from it, so
 * catching this type also catches priority refusals.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>A download job could not be handled.</summary>
    [Serializable]
    public class DownloadException : OipClientException {
        public DownloadException(string message) : base(message) {
        }

        public DownloadException(string message, System.Exception cause) : base(message, cause) {
        }

        /// <summary>
        /// Serialization constructor; this class adds no fields of its own.
        /// </summary>
        public DownloadException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
