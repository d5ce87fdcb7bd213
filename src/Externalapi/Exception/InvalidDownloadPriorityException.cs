/*
 * Carries the refused download priority along with the message and cause. It keeps the priority
 * across serialization by storing it as an int under the key mPriority.
 */
using System;
using System.Runtime.Serialization;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>A download job can't have the priority asked for.</summary>
    [Serializable]
    public class InvalidDownloadPriorityException : DownloadException {
        internal DownloadPriorityEnum mPriority;

        public InvalidDownloadPriorityException(string message, DownloadPriorityEnum priority, System.Exception cause)
            : base(message, cause) {
            mPriority = priority;
        }

        public InvalidDownloadPriorityException(SerializationInfo info, StreamingContext context) : base(info, context) {
            // Reads back the int that GetObjectData wrote and casts it to the enum; the key must
            // match the one used there.
            mPriority = (DownloadPriorityEnum)info.GetInt32("mPriority");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            // The base call stores the message, the cause and the OipClientException fields before
            // the priority is added.
            base.GetObjectData(info, context);
            info.AddValue("mPriority", (int)mPriority);
        }

        /// <summary>The priority that was refused.</summary>
        public virtual DownloadPriorityEnum Priority {
            get { return mPriority; }
        }
    }
}
