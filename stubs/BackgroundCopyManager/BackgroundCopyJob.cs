// Part of the stand-in for the Windows BITS service and its COM interop: jobs, their files and errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace BackgroundCopyManager
{
    /// <summary>
    /// A download job. Resume downloads the files in order over HTTP on a background thread into temporary
    /// files beside the local names; Complete moves them to the local names, Cancel deletes them.
    /// </summary>
    internal class BackgroundCopyJob : IBackgroundCopyJob
    {
        private const uint NOTIFY_TRANSFERRED = 1;
        private const uint NOTIFY_ERROR = 2;
        private const uint NOTIFY_MODIFICATION = 8;

        private readonly object mLock = new object();
        private readonly GUID mId = new GUID(Guid.NewGuid());
        private readonly List<BackgroundCopyFile> mFiles = new List<BackgroundCopyFile>();
        private string mDisplayName;
        private string mDescription = "";
        private uint mNoProgressTimeout = 1209600;
        private BG_JOB_PRIORITY mPriority = BG_JOB_PRIORITY.BG_JOB_PRIORITY_NORMAL;
        private BG_JOB_PROXY_USAGE mProxyUsage = BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_PRECONFIG;
        private string mProxyList;
        private string mBypassList;
        private object mCallback;
        private uint mNotifyFlags = NOTIFY_TRANSFERRED | NOTIFY_ERROR;
        private BG_JOB_STATE mState = BG_JOB_STATE.BG_JOB_STATE_SUSPENDED;

        /// <summary>
        /// Bumped by Suspend, Cancel and Complete: a transfer started under an older value stops quietly.
        /// </summary>
        private int mRun;
        private Thread mWorker;
        private HttpWebRequest mRequest;

        public BackgroundCopyJob(string displayName)
        {
            mDisplayName = displayName;
        }

        public void SetDisplayName(string value) { mDisplayName = value; }
        public void GetDisplayName(out string value) { value = mDisplayName; }
        public void SetDescription(string value) { mDescription = value; }
        public void GetDescription(out string value) { value = mDescription; }
        public void SetNoProgressTimeout(uint seconds) { mNoProgressTimeout = seconds; }
        public void GetNoProgressTimeout(out uint seconds) { seconds = mNoProgressTimeout; }
        public void SetPriority(BG_JOB_PRIORITY value) { mPriority = value; }
        public void GetPriority(out BG_JOB_PRIORITY value) { value = mPriority; }
        public void SetNotifyInterface(object callback) { mCallback = callback; }
        public void SetNotifyFlags(uint flags) { mNotifyFlags = flags; }
        public void GetId(out GUID id) { id = mId; }

        public void SetProxySettings(BG_JOB_PROXY_USAGE usage, string proxyList, string bypassList)
        {
            mProxyUsage = usage;
            mProxyList = proxyList;
            mBypassList = bypassList;
        }

        public void GetProxySettings(out BG_JOB_PROXY_USAGE usage, out string proxyList, out string bypassList)
        {
            usage = mProxyUsage;
            proxyList = mProxyList;
            bypassList = mBypassList;
        }

        public void GetState(out BG_JOB_STATE state)
        {
            lock (mLock) state = mState;
        }

        /// <summary>
        /// Adds a file; its temporary file goes in the directory of the local name.
        /// </summary>
        public void AddFile(string remoteUrl, string localName)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(localName));
            string tempName = Path.Combine(directory, "BIT" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant() + ".tmp");
            lock (mLock) mFiles.Add(new BackgroundCopyFile(mLock, remoteUrl, localName, tempName));
        }

        public void EnumFiles(out IEnumBackgroundCopyFiles files)
        {
            lock (mLock) files = new BitsEnumerator(mFiles.ToArray());
        }

        /// <summary>
        /// Starts (or continues) the transfer of a suspended or failed job on a background thread.
        /// </summary>
        public void Resume()
        {
            lock (mLock)
            {
                if (mState != BG_JOB_STATE.BG_JOB_STATE_SUSPENDED && mState != BG_JOB_STATE.BG_JOB_STATE_ERROR)
                    return;
                int run = ++mRun;
                Thread previous = mWorker;
                mState = BG_JOB_STATE.BG_JOB_STATE_QUEUED;
                mWorker = new Thread(() => Transfer(run, previous));
                mWorker.IsBackground = true;
                mWorker.Name = "BITS job " + mDisplayName;
                mWorker.Start();
            }
        }

        /// <summary>
        /// Stops the transfer; a later Resume starts the unfinished file over.
        /// </summary>
        public void Suspend()
        {
            lock (mLock) Stop(BG_JOB_STATE.BG_JOB_STATE_SUSPENDED);
        }

        /// <summary>
        /// Stops the transfer, deletes the temporary files and drops the job.
        /// </summary>
        public void Cancel()
        {
            lock (mLock)
            {
                Stop(BG_JOB_STATE.BG_JOB_STATE_CANCELLED);
                foreach (BackgroundCopyFile file in mFiles)
                {
                    if (file.Progress.Completed != 0) File.Delete(file.TempName);
                }
            }
            BackgroundCopyManagerClass.Remove(this);
        }

        /// <summary>
        /// Moves every downloaded file to its local name (replacing an existing file) and drops the job.
        /// </summary>
        public void Complete()
        {
            lock (mLock)
            {
                Stop(BG_JOB_STATE.BG_JOB_STATE_ACKNOWLEDGED);
                foreach (BackgroundCopyFile file in mFiles)
                {
                    if (file.Progress.Completed == 0) continue;
                    if (File.Exists(file.LocalName)) File.Delete(file.LocalName);
                    File.Move(file.TempName, file.LocalName);
                }
            }
            BackgroundCopyManagerClass.Remove(this);
        }

        /// <summary>
        /// Sets the state and stops a running transfer (the caller holds mLock).
        /// </summary>
        private void Stop(BG_JOB_STATE state)
        {
            mRun++;
            mState = state;
            if (mRequest != null) mRequest.Abort();
        }

        /// <summary>
        /// The background transfer: each unfinished file in order, then TRANSFERRED or ERROR.
        /// </summary>
        private void Transfer(int run, Thread previous)
        {
            if (previous != null) previous.Join();
            BackgroundCopyFile file;
            while ((file = NextFile(run)) != null)
            {
                BackgroundCopyError error = Download(file, run);
                if (error != null)
                {
                    if (SetState(run, BG_JOB_STATE.BG_JOB_STATE_ERROR))
                        Notify(NOTIFY_ERROR, callback => callback.JobError(this, error));
                    return;
                }
            }
            if (SetState(run, BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED))
                Notify(NOTIFY_TRANSFERRED, callback => callback.JobTransferred(this));
        }

        private BackgroundCopyFile NextFile(int run)
        {
            lock (mLock)
            {
                if (run != mRun) return null;
                return mFiles.Find(file => file.Progress.Completed == 0);
            }
        }

        /// <summary>
        /// Downloads one file into its temporary file; returns the error, or null when done or stopped.
        /// </summary>
        private BackgroundCopyError Download(BackgroundCopyFile file, int run)
        {
            BG_ERROR_CONTEXT context = BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_GENERAL_TRANSPORT;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(file.RemoteName);
                if (mProxyUsage == BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY)
                    request.Proxy = null;
                else if (mProxyUsage == BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_OVERRIDE)
                    request.Proxy = new WebProxy(mProxyList.Split(' ')[0]);
                if (mNoProgressTimeout > 0)
                    request.Timeout = request.ReadWriteTimeout = (int)Math.Min(mNoProgressTimeout * 1000L, int.MaxValue);
                lock (mLock)
                {
                    if (run != mRun) return null;
                    mRequest = request;
                    file.Progress.BytesTotal = ulong.MaxValue;
                    file.Progress.BytesTransferred = 0;
                }
                if (!SetState(run, BG_JOB_STATE.BG_JOB_STATE_CONNECTING)) return null;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                {
                    if (response.ContentLength >= 0)
                    {
                        lock (mLock) file.Progress.BytesTotal = (ulong)response.ContentLength;
                    }
                    if (!SetState(run, BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING)) return null;
                    context = BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_LOCAL_FILE;
                    using (FileStream output = new FileStream(file.TempName, FileMode.Create))
                    {
                        byte[] buffer = new byte[65536];
                        while (true)
                        {
                            context = BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_GENERAL_TRANSPORT;
                            int count = input.Read(buffer, 0, buffer.Length);
                            context = BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_LOCAL_FILE;
                            if (count == 0) break;
                            output.Write(buffer, 0, count);
                            lock (mLock) file.Progress.BytesTransferred += (ulong)count;
                        }
                    }
                }
                lock (mLock)
                {
                    if (run != mRun) return null;
                    file.Progress.BytesTotal = file.Progress.BytesTransferred;
                    file.Progress.Completed = 1;
                }
                return null;
            }
            catch (Exception e)
            {
                lock (mLock)
                {
                    if (run != mRun) return null;
                }
                HttpWebResponse failed = e is WebException ? ((WebException)e).Response as HttpWebResponse : null;
                if (failed == null) return new BackgroundCopyError(file, context, e.HResult, e.Message);
                using (failed)
                {
                    int status = (int)failed.StatusCode;
                    return new BackgroundCopyError(file, BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_REMOTE_FILE,
                        unchecked((int)0x80190000) | status, "HTTP status " + status + " " + failed.StatusDescription + ": " + file.RemoteName);
                }
            }
            finally
            {
                lock (mLock)
                {
                    mRequest = null;
                    if (file.Progress.Completed == 0 && File.Exists(file.TempName)) File.Delete(file.TempName);
                }
            }
        }

        /// <summary>
        /// Changes the state of a transfer that has not been stopped, with a modification notification.
        /// </summary>
        private bool SetState(int run, BG_JOB_STATE state)
        {
            lock (mLock)
            {
                if (run != mRun) return false;
                mState = state;
            }
            Notify(NOTIFY_MODIFICATION, callback => callback.JobModification(this, 0));
            return true;
        }

        /// <summary>
        /// Calls the notify interface when it is set and wants this notification; its exceptions are ignored, as by the service.
        /// </summary>
        private void Notify(uint flag, Action<IBackgroundCopyCallback> call)
        {
            IBackgroundCopyCallback callback = mCallback as IBackgroundCopyCallback;
            if (callback == null || (mNotifyFlags & flag) == 0) return;
            try
            {
                call(callback);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// One file of a job; its progress is guarded by the job's lock.
    /// </summary>
    internal class BackgroundCopyFile : IBackgroundCopyFile
    {
        private readonly object mLock;
        internal readonly string RemoteName;
        internal readonly string LocalName;
        internal readonly string TempName;
        internal _BG_FILE_PROGRESS Progress;

        public BackgroundCopyFile(object jobLock, string remoteName, string localName, string tempName)
        {
            mLock = jobLock;
            RemoteName = remoteName;
            LocalName = localName;
            TempName = tempName;
            Progress.BytesTotal = ulong.MaxValue;
        }

        public void GetLocalName(out string value) { value = LocalName; }
        public void GetRemoteName(out string value) { value = RemoteName; }

        public void GetProgress(out _BG_FILE_PROGRESS progress)
        {
            lock (mLock) progress = Progress;
        }
    }

    /// <summary>
    /// The error that stopped a job, for one of its files.
    /// </summary>
    internal class BackgroundCopyError : IBackgroundCopyError
    {
        private BackgroundCopyFile mFile;
        private BG_ERROR_CONTEXT mContext;
        private int mCode;
        private string mDescription;

        public BackgroundCopyError(BackgroundCopyFile file, BG_ERROR_CONTEXT context, int code, string description)
        {
            mFile = file;
            mContext = context;
            mCode = code;
            mDescription = description;
        }

        public void GetFile(out IBackgroundCopyFile file) { file = mFile; }
        public void GetError(out BG_ERROR_CONTEXT context, out int code) { context = mContext; code = mCode; }
        public void GetErrorDescription(uint languageId, out string description) { description = mDescription; }
    }
}
