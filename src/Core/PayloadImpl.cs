using System;
using Intuit.Spc.Foundations.Portability.Collections;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>The content of a message: its bytes and its named properties.</summary>
    [Serializable]
    public class PayloadImpl {
        internal byte[] mBytes;
        internal SpcfHashMap<string, string> mProperties = new SpcfHashMap<string, string>();
        internal SpcfArrayList<string> mPropertyKeys = new SpcfArrayList<string>();

        public virtual byte[] PayloadBytes {
            set { mBytes = value; }
            get { return mBytes; }
        }

        public virtual byte[] PayloadContent {
            get { return mBytes; }
        }

        /// <summary>Sets a property; a new name goes after the names set before.</summary>
        public virtual void SetProperty(string name, string value) {
            bool known = false;
            foreach (string key in mPropertyKeys) {
                known = known || key.Equals(name);
            }
            if (!known) {
                mPropertyKeys.Add(name);
            }
            mProperties.Add(name, value);
        }

        public virtual SpcfMap<string, string> Properties {
            get { return mProperties; }
        }

        /// <summary>The property names in the order they were first set.</summary>
        public virtual SpcfList<string> PropertyKeysOrdered {
            get { return mPropertyKeys; }
        }

        /// <summary>The bytes the payload checksum is calculated over.</summary>
        public virtual byte[] BytesForChecksumCalc {
            get { return mBytes; }
        }
    }
}
