/*
 * Signals a failed exchange with the server. NetworkUnavailableException derives from it, so
 * catching this type also catches the case where the server could not be reached at all.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>The server could not be talked to.</summary>
    [Serializable]
    public class NetworkCommunicationException : OipClientException {
        public NetworkCommunicationException(string message) : base(message) {
        }

        public NetworkCommunicationException(string message, System.Exception cause) : base(message, cause) {
        }

        public NetworkCommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
