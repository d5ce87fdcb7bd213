using System;
using Intuit.Spc.Foundations.Portability.Reflect;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Util;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>A unit of background work for the job worker.</summary>
    [Serializable]
    public abstract class AbstractJob {
        internal string mJobId = StringUtil.GenerateInternalId();
        internal string mJobStatus = "new";

        public virtual string JobId {
            get { return mJobId; }
        }

        /// <summary>new, complete, cancelled or error.</summary>
        public virtual string JobStatus {
            set { mJobStatus = value; }
            get { return mJobStatus; }
        }

        /// <summary>The listener told about the job when none was registered with it.</summary>
        public virtual IApiCallListener DefaultListener {
            get { return new ApiCallEmptyListener(); }
        }

        public override string ToString() {
            return SpcfClass.ClassNameForObject(this) + "[" + mJobId + ", " + mJobStatus + "]";
        }
    }
}
