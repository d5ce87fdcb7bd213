using System;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Transfer {
    /// <summary>One file of a download job: where it comes from and goes to, its progress and its error.</summary>
    [Serializable]
    public class DownloadFileImpl {
        internal string mLocalName;
        internal string mRemoteName;
        internal string mTemporaryName;
        internal long mBytesTotal = -1;
        internal long mBytesTransferred;
        internal DownloadFileStateEnum mState = DownloadFileStateEnum.OK;
        internal int mErrorCode = (int)DownloadFileErrorEnum.NONE;
        internal string mErrorDescription;
        internal int mErrorCodeSpecific;
        internal string mMostRecentHttpHeaderValue;

        public DownloadFileImpl(string localName, string remoteName) {
            mLocalName = localName;
            mRemoteName = remoteName;
        }

        public virtual string LocalName {
            set { mLocalName = value; }
            get { return mLocalName; }
        }

        public virtual string RemoteName {
            set { mRemoteName = value; }
            get { return mRemoteName; }
        }

        /// <summary>Where the file is written while it downloads without the download service.</summary>
        public virtual string TemporaryName {
            set { mTemporaryName = value; }
            get { return mTemporaryName; }
        }

        /// <summary>The file's size in bytes; -1 while unknown.</summary>
        public virtual long BytesTotal {
            set { mBytesTotal = value; }
            get { return mBytesTotal; }
        }

        public virtual long BytesTransferred {
            set { mBytesTransferred = value; }
            get { return mBytesTransferred; }
        }

        public virtual void AddBytesTransferred(int bytes) {
            mBytesTransferred += bytes;
        }

        /// <summary>Sets a DownloadFileErrorEnum code; any code but NONE puts the file in GENERAL_ERROR.</summary>
        public virtual void SetError(int errorCode, string description) {
            mErrorCode = errorCode;
            mErrorDescription = description;
            mState = errorCode == (int)DownloadFileErrorEnum.NONE ? DownloadFileStateEnum.OK : DownloadFileStateEnum.GENERAL_ERROR;
        }

        /// <summary>Sets the file's state; any state but OK is an error.</summary>
        public virtual void SetError(DownloadFileStateEnum state, string description) {
            mState = state;
            mErrorDescription = description;
        }

        public virtual bool IsInError() {
            return mState != DownloadFileStateEnum.OK;
        }

        public virtual DownloadFileStateEnum State {
            get { return mState; }
        }

        /// <summary>The DownloadFileErrorEnum code last set, as an int.</summary>
        public virtual int ErrorCode {
            get { return mErrorCode; }
        }

        public virtual string ErrorDescription {
            get { return mErrorDescription; }
        }

        /// <summary>The download service's own error code.</summary>
        public virtual int ErrorCodeSpecific {
            set { mErrorCodeSpecific = value; }
            get { return mErrorCodeSpecific; }
        }

        /// <summary>Records the last range header received, for unit tests.</summary>
        public virtual void Utc_setMostRecentHttpHeaderValue(string value) {
            mMostRecentHttpHeaderValue = value;
        }

        public virtual string Utc_getMostRecentHttpHeaderValue() {
            return mMostRecentHttpHeaderValue;
        }
    }
}
