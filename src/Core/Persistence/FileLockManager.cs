using System.Collections.Generic;
using System.IO;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Persistence {
    /// <summary>Hands out the one lock object per store directory, process-wide; file access to a store happens inside it.</summary>
    public class FileLockManager {
        private static Dictionary<string, FileLockManager> sLocks = new Dictionary<string, FileLockManager>();

        private FileLockManager() {
        }

        /// <summary>The lock of the given directory; every spelling of the same full path gives the same object.</summary>
        public static FileLockManager Instance(string directory) {
            string key = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            lock (sLocks) {
                FileLockManager fileLock;
                if (!sLocks.TryGetValue(key, out fileLock)) {
                    fileLock = new FileLockManager();
                    sLocks.Add(key, fileLock);
                }
                return fileLock;
            }
        }
    }
}
