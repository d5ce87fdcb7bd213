using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Persistence {
    /// <summary>
    /// Keeps one broker's jobs on disk, in path/subdir/brokerId: one BinaryFormatter file per job, named
    /// "stamp_id.ext" where the stamp is the time the job was first stored, so listings come oldest first.
    /// </summary>
    public class PersistenceManager {
        private const string DELIVERY_JOB_EXT = ".dj";
        private const string DOWNLOAD_JOB_EXT = ".dl";
        private const string BROKER_MARK_FILE = "broker.mark";
        private const int STAMP_LENGTH = 19;

        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(PersistenceManager));
        private static object sStampLock = new object();
        private static long sLastStamp;

        internal string mStorageDirectory;
        internal bool mInitialized;

        public PersistenceManager() {
        }

        /// <summary>Creates the store directory path/subdir/brokerId. The two flags are part of the callers'
        /// signature; this store has no use for them.</summary>
        /// <exception cref="OIPClientPersistenceException">if the directory cannot be created.</exception>
        public virtual void Initialize(string path, string subdir, bool flagA, bool flagB, string brokerId) {
            try {
                string directory = Path.GetFullPath(Path.Combine(path, subdir, brokerId));
                Directory.CreateDirectory(directory);
                mStorageDirectory = directory;
            } catch (Exception e) {
                throw new OIPClientPersistenceException("Unable to create the persistent store " + subdir + " for broker "
                    + brokerId + " under " + path + ": " + e.Message, e);
            }
            mInitialized = true;
            logger.Debug("PersistenceManager initialized in " + mStorageDirectory);
        }

        public virtual void Deinitialize() {
            mInitialized = false;
        }

        public virtual bool IsInitialized() {
            return mInitialized;
        }

        public virtual string StorageDirectory {
            get { return mStorageDirectory; }
        }

        /// <summary>The key naming this store (its directory), e.g. for ThreadLocalStore.</summary>
        public virtual string PDir {
            get { return mStorageDirectory; }
        }

        /// <exception cref="PersistenceStorageException">if the job cannot be written.</exception>
        public virtual void StoreDeliveryJob(DeliveryJob job) {
            Store(job.JobId, DELIVERY_JOB_EXT, job);
        }

        /// <exception cref="OIPClientPersistenceException">if the job's file cannot be deleted.</exception>
        public virtual void DeleteDeliveryJob(DeliveryJob job) {
            Delete(job.JobId, DELIVERY_JOB_EXT);
        }

        /// <summary>Every stored DeliveryJob, oldest first.</summary>
        /// <exception cref="PersistenceRetrievalException">if a job cannot be read.</exception>
        public virtual SpcfList<DeliveryJob> AllDeliveryJobsForThisBroker {
            get {
                SpcfArrayList<DeliveryJob> jobs = SpcfFactory.Instance.CreateArrayList<DeliveryJob>();
                foreach (object job in RetrieveAll(DELIVERY_JOB_EXT)) {
                    jobs.Add((DeliveryJob)job);
                }
                return jobs;
            }
        }

        /// <summary>The stored DeliveryJob holding the given message, or null.</summary>
        /// <exception cref="PersistenceRetrievalException">if a job cannot be read.</exception>
        public virtual DeliveryJob GetDeliveryJobWithMessage(string messageId) {
            foreach (DeliveryJob job in AllDeliveryJobsForThisBroker) {
                foreach (ISendableMessage message in job.Messages) {
                    if (messageId.Equals(message.MessageId)) {
                        return job;
                    }
                }
            }
            return null;
        }

        /// <exception cref="PersistenceStorageException">if the job cannot be written.</exception>
        public virtual void StoreDownloadJob(DownloadJobImpl job) {
            Store(job.ID, DOWNLOAD_JOB_EXT, job);
        }

        /// <exception cref="OIPClientPersistenceException">if the job's file cannot be deleted.</exception>
        public virtual void DeleteDownloadJob(string id) {
            Delete(id, DOWNLOAD_JOB_EXT);
        }

        /// <summary>Every stored DownloadJobImpl, oldest first.</summary>
        /// <exception cref="PersistenceRetrievalException">if a job cannot be read.</exception>
        public virtual SpcfArrayList<object> RetrieveDownloadJobs() {
            return RetrieveAll(DOWNLOAD_JOB_EXT);
        }

        /// <summary>Writes (or renews) the file marking this broker alive.</summary>
        /// <exception cref="PersistenceStorageException">if the mark cannot be written.</exception>
        public virtual void StoreBrokerMark() {
            try {
                lock (FileLockManager.Instance(mStorageDirectory)) {
                    File.WriteAllText(Path.Combine(mStorageDirectory, BROKER_MARK_FILE), DateTime.UtcNow.ToString("o"));
                }
            } catch (Exception e) {
                throw new PersistenceStorageException("Unable to write the broker mark in " + mStorageDirectory + ": " + e.Message, e);
            }
        }

        /// <summary>Writes the object to its job's file, keeping the file (and so its place in the order) when it exists.</summary>
        private void Store(string id, string extension, object item) {
            try {
                MemoryStream bytes = new MemoryStream();
                new BinaryFormatter().Serialize(bytes, item);
                lock (FileLockManager.Instance(mStorageDirectory)) {
                    string file = FindFile(id, extension);
                    if (file == null) {
                        file = Path.Combine(mStorageDirectory, NextStamp().ToString("D" + STAMP_LENGTH) + "_" + id + extension);
                    }
                    File.WriteAllBytes(file, bytes.ToArray());
                }
            } catch (Exception e) {
                throw new PersistenceStorageException("Unable to store job " + id + " in " + mStorageDirectory + ": " + e.Message, e);
            }
        }

        private void Delete(string id, string extension) {
            try {
                lock (FileLockManager.Instance(mStorageDirectory)) {
                    string file = FindFile(id, extension);
                    if (file != null) {
                        File.Delete(file);
                    }
                }
            } catch (Exception e) {
                throw new OIPClientPersistenceException("Unable to delete job " + id + " from " + mStorageDirectory + ": " + e.Message, e);
            }
        }

        private SpcfArrayList<object> RetrieveAll(string extension) {
            SpcfArrayList<object> items = SpcfFactory.Instance.CreateArrayList<object>();
            try {
                lock (FileLockManager.Instance(mStorageDirectory)) {
                    string[] files = Directory.GetFiles(mStorageDirectory);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (string file in files) {
                        if (file.EndsWith(extension, StringComparison.Ordinal)) {
                            using (FileStream stream = File.OpenRead(file)) {
                                items.Add(new BinaryFormatter().Deserialize(stream));
                            }
                        }
                    }
                }
            } catch (Exception e) {
                throw new PersistenceRetrievalException("Unable to read stored jobs from " + mStorageDirectory + ": " + e.Message, e);
            }
            return items;
        }

        /// <summary>The file holding the job with the given id, or null. Call inside the directory lock.</summary>
        private string FindFile(string id, string extension) {
            foreach (string file in Directory.GetFiles(mStorageDirectory)) {
                string name = Path.GetFileName(file);
                if (name.Length > STAMP_LENGTH && name.Substring(STAMP_LENGTH).Equals("_" + id + extension)) {
                    return file;
                }
            }
            return null;
        }

        /// <summary>The current time in ticks, made strictly increasing.</summary>
        private static long NextStamp() {
            lock (sStampLock) {
                sLastStamp = Math.Max(DateTime.UtcNow.Ticks, sLastStamp + 1);
                return sLastStamp;
            }
        }
    }
}
