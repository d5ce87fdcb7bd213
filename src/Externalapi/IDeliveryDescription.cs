/*
 * A read-only view of how a received message was delivered: its channel, its priority, and its
 * start and expiry dates as SpcfCalendar values.
 */
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi {
    /// <summary>How a received message was delivered.</summary>
    public interface IDeliveryDescription {
        string ChannelName { get; }
        PriorityEnum Priority { get; }
        SpcfCalendar StartDate { get; }
        SpcfCalendar ExpireDate { get; }
    }
}
