using System;
using System.Collections.Generic;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Tls {
    /// <summary>Values kept per thread, by key.</summary>
    public class ThreadLocalStore {
        [ThreadStatic]
        private static Dictionary<object, object> sValues;

        /// <summary>The value this thread put under the key, or null.</summary>
        public static object Get(object key) {
            object value = null;
            if (sValues != null) {
                sValues.TryGetValue(key, out value);
            }
            return value;
        }

        /// <summary>Puts the value under the key for this thread, replacing any earlier one.</summary>
        public static void Put(object key, object value) {
            if (sValues == null) {
                sValues = new Dictionary<object, object>();
            }
            sValues[key] = value;
        }
    }
}
