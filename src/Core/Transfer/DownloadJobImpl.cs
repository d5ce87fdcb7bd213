/*
 * Holds the settings and files of one download job and tells how far the job has got. Callers
 * configure the job and add files. IsFileTransferCompleted checks each file's byte counts and
 * error state. FinalizeJob then moves the good files from their temporary names into place, and
 * Dispose removes temporary files, logging failed deletes instead of throwing.
 */
using System;
using System.IO;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.DataTransfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Transfer {
    /// <summary>A download job: its files, priority, state and proxy.</summary>
    [Serializable]
    public class DownloadJobImpl : INewDownloadJob, IQueuedDownloadJob {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(DownloadJobImpl));

        internal string mID;
        internal string mOwner;
        internal string mDisplayName;
        /// <summary>
        /// A new job starts in NEW with FOREGROUND priority until a caller changes these.
        /// </summary>
        internal DownloadJobStateEnum mStatus = DownloadJobStateEnum.NEW;
        internal DownloadPriorityEnum mPriority = DownloadPriorityEnum.FOREGROUND;
        /// <summary>
        /// 14 days × 86400 seconds a day = 1209600 seconds.
        /// </summary>
        internal int mNoProgressTimeout = 1209600;
        internal DownloadProxy mProxy;
        /// <summary>
        /// The list is created together with the job, so AddFile and the loops below never meet a
        /// null list.
        /// </summary>
        internal SpcfArrayList<DownloadFileImpl> mFiles = SpcfFactory.Instance.CreateArrayList<DownloadFileImpl>();

        public DownloadJobImpl() {
        }

        public virtual string ID {
            set { mID = value; }
            get { return mID; }
        }

        public virtual string Owner {
            set { mOwner = value; }
            get { return mOwner; }
        }

        public virtual string DisplayName {
            set { mDisplayName = value; }
            get { return mDisplayName; }
        }

        public virtual DownloadJobStateEnum Status {
            set { mStatus = value; }
            get { return mStatus; }
        }

        public virtual DownloadPriorityEnum Priority {
            set { mPriority = value; }
            get { return mPriority; }
        }

        /// <summary>Seconds without progress before the job gives up; 14 days by default.</summary>
        public virtual int NoProgressTimeout {
            set { mNoProgressTimeout = value; }
            get { return mNoProgressTimeout; }
        }

        public virtual DownloadProxy Proxy {
            set { mProxy = value; }
            get { return mProxy; }
        }

        public virtual SpcfArrayList<DownloadFileImpl> Files {
            get { return mFiles; }
        }

        public virtual void AddFile(DownloadFileImpl file) {
            mFiles.Add(file);
        }

        /// <summary>True when every file is either fully transferred or in error.</summary>
        public virtual bool IsFileTransferCompleted() {
            foreach (DownloadFileImpl file in mFiles) {
                // A BytesTotal of -1 means the size is unknown, so such a file never counts as
                // transferred. For example, total 500 with 500 transferred counts, while total -1
                // with 0 transferred does not.
                bool transferred = file.BytesTotal >= 0 && file.BytesTransferred == file.BytesTotal;
                if (!transferred && !file.IsInError()) {
                    return false;
                }
            }
            // Reached once every file has passed, and also when the job has no files at all.
            return true;
        }

        public virtual bool IsCompleted() {
            // Only these two states count as finished; FINAL_ERROR, CANCELLED and every other
            // state do not.
            return mStatus == DownloadJobStateEnum.COMPLETED || mStatus == DownloadJobStateEnum.READY_FOR_READ;
        }

        /// <summary>Moves each file not in error from its temporary name to its local name, replacing what is there.</summary>
        public virtual void FinalizeJob() {
            foreach (DownloadFileImpl file in mFiles) {
                // Files in error stay under their temporary names.
                if (!file.IsInError()) {
                    // The local file is deleted first because File.Move throws when the
                    // destination exists; File.Delete does nothing when there is no file there.
                    File.Delete(file.LocalName);
                    File.Move(file.TemporaryName, file.LocalName);
                }
            }
        }

        /// <summary>Deletes the job's temporary files.</summary>
        public virtual void Dispose() {
            foreach (DownloadFileImpl file in mFiles) {
                // Files that never got a temporary name are skipped.
                if (file.TemporaryName != null) {
                    try {
                        // File.Delete does not throw when the file is already gone, for example
                        // after FinalizeJob moved it, so only real IO failures reach the catch.
                        File.Delete(file.TemporaryName);
                    } catch (IOException e) {
                        // A failed delete is only logged, so one locked file does not stop the
                        // remaining files from being deleted.
                        logger.Warn("Unable to delete temporary file " + file.TemporaryName + " of job " + mID + ": " + e.Message);
                    }
                }
            }
        }
    }
}
