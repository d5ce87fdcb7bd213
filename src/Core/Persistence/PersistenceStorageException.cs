/*
 * Signals a failed write to the persistence store as a kind of OIPClientPersistenceException, so a
 * caller that catches that base type also catches this one.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Persistence {
    /// <summary>Something could not be written to the store.</summary>
    [Serializable]
    public class PersistenceStorageException : OIPClientPersistenceException {
        public PersistenceStorageException(string message) : base(message) {
        }

        public PersistenceStorageException(string message, Exception cause) : base(message, cause) {
        }

        /// <summary>
        /// Used by the runtime's serialization to rebuild the exception from its stored state.
        /// </summary>
        protected PersistenceStorageException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
