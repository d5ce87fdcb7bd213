using System.Threading;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Factory {
    /// <summary>Process-wide values the client hands out.</summary>
    public class OipFactory {
        private static int sIncrement = 0;

        /// <summary>The next of 0001, 0002, ... (used to name background threads).</summary>
        public static string Next4DigIncrementValue {
            get { return Interlocked.Increment(ref sIncrement).ToString("0000"); }
        }
    }
}
