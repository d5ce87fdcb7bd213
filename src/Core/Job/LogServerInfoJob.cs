using System;
using Intuit.Spc.Foundations.Portability.Util;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>Logs the server's info.</summary>
    [Serializable]
    public class LogServerInfoJob : AbstractJob {
        internal SpcfCalendar mQueueDate = SpcfCalendar.Now;

        /// <summary>When the job was made.</summary>
        public virtual SpcfCalendar QueueDate {
            get { return mQueueDate; }
        }
    }
}
