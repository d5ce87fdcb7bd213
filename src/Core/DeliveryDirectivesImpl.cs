using System;
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>Where and how a message is to be delivered.</summary>
    [Serializable]
    public class DeliveryDirectivesImpl {
        public virtual string Channel { get; set; }

        /// <summary>The message's stage; -1 when unset.</summary>
        public virtual int MessageStage { get; set; } = -1;

        public virtual PriorityEnum Priority { get; set; }

        public virtual SpcfCalendar StartDate { get; set; }

        public virtual SpcfCalendar ExpireDate { get; set; }
    }
}
