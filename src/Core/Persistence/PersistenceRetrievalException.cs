/*
 * Signals a failed read from the persistence store as a kind of OIPClientPersistenceException, so
 * a caller that catches that base type also catches this one.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Persistence {
    /// <summary>Something could not be read back from the store.</summary>
    [Serializable]
    public class PersistenceRetrievalException : OIPClientPersistenceException {
        public PersistenceRetrievalException(string message) : base(message) {
        }

        public PersistenceRetrievalException(string message, Exception cause) : base(message, cause) {
        }

        /// <summary>
        /// Used by the runtime's serialization to rebuild the exception from its stored state.
        /// </summary>
        protected PersistenceRetrievalException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
