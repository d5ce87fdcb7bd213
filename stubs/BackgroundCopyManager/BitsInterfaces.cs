// Part of the stand-in for the Windows BITS service and its COM interop: the interfaces.
namespace BackgroundCopyManager
{
    /// <summary>
    /// The BITS manager: creates and lists jobs.
    /// </summary>
    public interface IBackgroundCopyManager
    {
        void CreateJob(string displayName, BG_JOB_TYPE type, out GUID jobId, out IBackgroundCopyJob job);
        void EnumJobs(uint flags, out IEnumBackgroundCopyJobs jobs);
    }

    /// <summary>
    /// A download job made of one or more files.
    /// </summary>
    public interface IBackgroundCopyJob
    {
        void SetDisplayName(string value);
        void GetDisplayName(out string value);
        void SetDescription(string value);
        void GetDescription(out string value);
        void SetNoProgressTimeout(uint seconds);
        void GetNoProgressTimeout(out uint seconds);
        void SetPriority(BG_JOB_PRIORITY value);
        void GetPriority(out BG_JOB_PRIORITY value);
        void SetProxySettings(BG_JOB_PROXY_USAGE usage, string proxyList, string bypassList);
        void GetProxySettings(out BG_JOB_PROXY_USAGE usage, out string proxyList, out string bypassList);
        /// <summary>Sets the IBackgroundCopyCallback to notify, or null for none.</summary>
        void SetNotifyInterface(object callback);
        void SetNotifyFlags(uint flags);
        void AddFile(string remoteUrl, string localName);
        void EnumFiles(out IEnumBackgroundCopyFiles files);
        void GetState(out BG_JOB_STATE state);
        void GetId(out GUID id);
        void Resume();
        void Suspend();
        void Cancel();
        void Complete();
    }

    /// <summary>
    /// Enumerates jobs.
    /// </summary>
    public interface IEnumBackgroundCopyJobs
    {
        /// <summary>Returns the next job; fetched is 1, or 0 (and job null) at the end.</summary>
        void Next(uint celt, out IBackgroundCopyJob job, ref uint fetched);
    }

    /// <summary>
    /// Enumerates the files of a job.
    /// </summary>
    public interface IEnumBackgroundCopyFiles
    {
        /// <summary>Returns the next file; fetched is 1, or 0 (and file null) at the end.</summary>
        void Next(uint celt, out IBackgroundCopyFile file, ref uint fetched);
    }

    /// <summary>
    /// One file of a job.
    /// </summary>
    public interface IBackgroundCopyFile
    {
        void GetLocalName(out string value);
        void GetRemoteName(out string value);
        void GetProgress(out _BG_FILE_PROGRESS progress);
    }

    /// <summary>
    /// The error that stopped a job.
    /// </summary>
    public interface IBackgroundCopyError
    {
        void GetFile(out IBackgroundCopyFile file);
        void GetError(out BG_ERROR_CONTEXT context, out int code);
        void GetErrorDescription(uint languageId, out string description);
    }

    /// <summary>
    /// Receives job notifications (see IBackgroundCopyJob.SetNotifyFlags: 1 transferred, 2 error, 8 modification).
    /// </summary>
    public interface IBackgroundCopyCallback
    {
        void JobTransferred(IBackgroundCopyJob job);
        void JobError(IBackgroundCopyJob job, IBackgroundCopyError error);
        void JobModification(IBackgroundCopyJob job, uint reserved);
    }
}
