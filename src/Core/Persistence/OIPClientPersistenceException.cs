/*
 * Signals that a store could not be set up or changed, carrying a message and, optionally, the
 * underlying cause.
 */
using System;
using System.Runtime.Serialization;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Persistence {
    /// <summary>A PersistenceManager could not set up or change its store.</summary>
    [Serializable]
    public class OIPClientPersistenceException : OipClientException {
        public OIPClientPersistenceException(string message) : base(message) {
        }

        public OIPClientPersistenceException(string message, Exception cause) : base(message, cause) {
        }

        /// <summary>
        /// Rebuilds the exception when it is deserialized, which a Serializable exception type
        /// needs.
        /// </summary>
        protected OIPClientPersistenceException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
