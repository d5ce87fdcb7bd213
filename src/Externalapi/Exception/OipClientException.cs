/*
 * Root of the client's exception hierarchy; it adds a module id, cause details and a suggested
 * resolution to the standard exception. GetObjectData writes these three fields and the
 * serialization constructor reads them back under matching keys. Subclasses that add fields
 * override GetObjectData and call this one first.
 */
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception {
    /// <summary>Base of every exception the OIP messaging client hands to its callers.</summary>
    [Serializable]
    public class OipClientException : System.Exception {
        internal int mModuleId;
        internal string mCauseDetails;
        internal string mSuggestedResolution;

        public OipClientException(string message) : base(message) {
        }

        public OipClientException(string message, System.Exception cause) : base(message, cause) {
        }

        public OipClientException(SerializationInfo info, StreamingContext context) : base(info, context) {
            // Reads exactly the keys that GetObjectData writes; renaming a key on either side
            // breaks deserialization.
            mModuleId = info.GetInt32("mModuleId");
            mCauseDetails = info.GetString("mCauseDetails");
            mSuggestedResolution = info.GetString("mSuggestedResolution");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("mModuleId", mModuleId);
            info.AddValue("mCauseDetails", mCauseDetails);
            info.AddValue("mSuggestedResolution", mSuggestedResolution);
        }

        /// <summary>Marks the exception as raised by the given client module.</summary>
        public virtual void OverrideModuleId(int moduleId) {
            // The module id has no public setter, so this is the public way to change it; it stays
            // 0 until this is called.
            mModuleId = moduleId;
        }

        public virtual int ModuleId {
            get { return mModuleId; }
        }

        public virtual string CauseDetails {
            set { mCauseDetails = value; }
            get { return mCauseDetails; }
        }

        public virtual string SuggestedResolution {
            set { mSuggestedResolution = value; }
            get { return mSuggestedResolution; }
        }
    }
}
