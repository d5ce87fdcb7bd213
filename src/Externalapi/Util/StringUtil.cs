using System;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Util {
    /// <summary>String helpers of the client.</summary>
    public class StringUtil {
        /// <summary>A new id, unique across processes and machines.</summary>
        public static string GenerateInternalId() {
            return Guid.NewGuid().ToString("N");
        }
    }
}
