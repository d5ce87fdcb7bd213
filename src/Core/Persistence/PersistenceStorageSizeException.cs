using System;
using System.Runtime.Serialization;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Persistence {
    /// <summary>The store has reached its size limit. Not an OIPClientPersistenceException: callers catch the two apart.</summary>
    [Serializable]
    public class PersistenceStorageSizeException : OipClientException {
        public PersistenceStorageSizeException(string message) : base(message) {
        }

        public PersistenceStorageSizeException(string message, Exception cause) : base(message, cause) {
        }

        protected PersistenceStorageSizeException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
