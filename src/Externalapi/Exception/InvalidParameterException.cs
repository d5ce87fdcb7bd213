/*
 * Reports an invalid parameter, optionally naming it, and carries that name across serialization
 * under the key mParameterName. Only the constructor that takes a message and a name sets the
 * name; with the other constructors ParameterName stays null.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>A parameter of the call, or data it names, is not valid.</summary>
    [Serializable]
    public class InvalidParameterException : OipClientException {
        internal string mParameterName;

        public InvalidParameterException(string message) : base(message) {
        }

        public InvalidParameterException(string message, System.Exception cause) : base(message, cause) {
        }

        public InvalidParameterException(string message, string parameterName) : base(message) {
            mParameterName = parameterName;
        }

        public InvalidParameterException(SerializationInfo info, StreamingContext context) : base(info, context) {
            // Must read the same key that GetObjectData writes.
            mParameterName = info.GetString("mParameterName");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            // Added after the base call so that the base exception's state is stored as well.
            info.AddValue("mParameterName", mParameterName);
        }

        /// <summary>The name of the parameter that was not valid, where known.</summary>
        public virtual string ParameterName {
            get { return mParameterName; }
        }
    }
}
