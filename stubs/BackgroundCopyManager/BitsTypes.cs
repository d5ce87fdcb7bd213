// Part of the stand-in for the Windows BITS service and its COM interop: the value types and enums.
using System;

namespace BackgroundCopyManager
{
    /// <summary>
    /// A BITS job identifier.
    /// </summary>
    public struct GUID
    {
        private Guid mValue;

        internal GUID(Guid value)
        {
            mValue = value;
        }

        /// <summary>
        /// Hash code of the identifier; the same for every copy of the same job id.
        /// </summary>
        public override int GetHashCode()
        {
            return mValue.GetHashCode();
        }
    }

    /// <summary>
    /// Progress of one file of a job.
    /// </summary>
    public struct _BG_FILE_PROGRESS
    {
        /// <summary>Size of the file in bytes, ulong.MaxValue while unknown.</summary>
        public ulong BytesTotal;
        /// <summary>Bytes downloaded so far.</summary>
        public ulong BytesTransferred;
        /// <summary>1 when the file is completely downloaded, else 0.</summary>
        public int Completed;
    }

    /// <summary>
    /// Job type (only downloads are supported).
    /// </summary>
    public enum BG_JOB_TYPE
    {
        /// <summary>
        /// Windows BITS also defines upload and upload-reply job types with values 1 and 2; this
        /// stub defines only the download type, so those values have no name here.
        /// </summary>
        BG_JOB_TYPE_DOWNLOAD = 0
    }

    /// <summary>
    /// Job priority.
    /// </summary>
    public enum BG_JOB_PRIORITY
    {
        BG_JOB_PRIORITY_FOREGROUND = 0,
        BG_JOB_PRIORITY_HIGH = 1,
        BG_JOB_PRIORITY_NORMAL = 2,
        BG_JOB_PRIORITY_LOW = 3
    }

    /// <summary>
    /// Job state.
    /// </summary>
    public enum BG_JOB_STATE
    {
        BG_JOB_STATE_QUEUED = 0,
        BG_JOB_STATE_CONNECTING = 1,
        BG_JOB_STATE_TRANSFERRING = 2,
        BG_JOB_STATE_SUSPENDED = 3,
        BG_JOB_STATE_ERROR = 4,
        BG_JOB_STATE_TRANSIENT_ERROR = 5,
        BG_JOB_STATE_TRANSFERRED = 6,
        BG_JOB_STATE_ACKNOWLEDGED = 7,
        BG_JOB_STATE_CANCELLED = 8
    }

    /// <summary>
    /// How a job reaches the network.
    /// </summary>
    public enum BG_JOB_PROXY_USAGE
    {
        BG_JOB_PROXY_USAGE_PRECONFIG = 0,
        BG_JOB_PROXY_USAGE_NO_PROXY = 1,
        BG_JOB_PROXY_USAGE_OVERRIDE = 2,
        BG_JOB_PROXY_USAGE_AUTODETECT = 3
    }

    /// <summary>
    /// Where an error happened.
    /// </summary>
    public enum BG_ERROR_CONTEXT
    {
        BG_ERROR_CONTEXT_NONE = 0,
        BG_ERROR_CONTEXT_UNKNOWN = 1,
        BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER = 2,
        BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION = 3,
        BG_ERROR_CONTEXT_LOCAL_FILE = 4,
        BG_ERROR_CONTEXT_REMOTE_FILE = 5,
        BG_ERROR_CONTEXT_GENERAL_TRANSPORT = 6,
        BG_ERROR_CONTEXT_REMOTE_APPLICATION = 7
    }
}
