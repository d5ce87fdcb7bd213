/*
 * Carries the delivery facts of one received message (channel, priority, and its start, expiry and
 * receive dates) as plain settable properties with no checks.
 */
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>How a received message was delivered.</summary>
    public class DeliveryDescriptionImpl : IDeliveryDescription {
        /// <summary>
        /// Program prints this to show which channel each received message came in on.
        /// </summary>
        public virtual string ChannelName { get; set; }

        public virtual SpcfCalendar ClientReceiveDate { get; set; }

        public virtual SpcfCalendar CustomerReceiveDate { get; set; }

        public virtual SpcfCalendar ExpireDate { get; set; }

        public virtual PriorityEnum Priority { get; set; }

        public virtual SpcfCalendar StartDate { get; set; }
    }
}
