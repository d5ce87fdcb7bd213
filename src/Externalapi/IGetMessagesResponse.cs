/*
 * Gives the messages received by one GetMessages call as a list of ReceivedMessageImpl, together
 * with their count.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi {
    /// <summary>The messages one GetMessages call received.</summary>
    public interface IGetMessagesResponse {
        int MessageCount { get; }
        SpcfList<ReceivedMessageImpl> ReceivedMessages { get; }
    }
}
