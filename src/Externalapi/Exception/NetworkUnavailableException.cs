/*
 * A NetworkCommunicationException for the narrower case of an unreachable server.
 * ExceptionTranslatorSpecific throws it for connect, name-resolution and timeout failures, and for
 * refused or unreachable socket errors.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>The server could not be reached at all.</summary>
    [Serializable]
    public class NetworkUnavailableException : NetworkCommunicationException {
        public NetworkUnavailableException(string message) : base(message) {
        }

        public NetworkUnavailableException(string message, System.Exception cause) : base(message, cause) {
        }

        public NetworkUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
