/*
 * Serves one broker's messaging on the OIP server at the configured ServiceUrl, either by filling
 * and performing an action from MessagingActionFactory or by calling the MessagingService proxy
 * directly. The state shared across calls is the MessageHistory of ids received per channel.
 * GetMessages excludes its ids from each fetch and adds the new ones. ClearMessageHistory removes
 * ids so they are no longer excluded, and PruneMessageHistory hands the history to an action that
 * trims it. The PersistenceManager is initialized in the constructor, which Ping relies on to
 * store the broker mark.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Core.Util;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Specific;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol {
    /// <summary>Sends and receives the messages of one OipBroker on the OIP server; the job worker calls it.</summary>
    public class MessageBrokerImpl : AbstractSubBroker, IMessageBroker {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(MessageBrokerImpl));
        private const string MESSAGING_SUBDIRECTORY = "Messaging";
        /// <summary>
        /// Upper bound on the connect wait in IsNetworkAvailable; once it passes, the check reports
        /// false.
        /// </summary>
        private const int NETWORK_CHECK_TIMEOUT_MILLIS = 5000;

        internal IInternalOIPConfiguration mOIPConfiguration;
        internal PersistenceManager mPerMan = new PersistenceManager();
        /// <summary>
        /// MsgHistory hands out this same object, so changes made through it show up in the next
        /// GetMessages.
        /// </summary>
        internal MessageHistory mMessageHistory = new MessageHistory();

        public MessageBrokerImpl(IInternalOIPConfiguration config, string oipBrokerId) {
            mOIPConfiguration = config;
            mOipBrokerId = oipBrokerId;
            // The store goes in the Messaging subdirectory of the persistence path and is given
            // the broker id. It must be initialized here before Ping can store a mark.
            mPerMan.Initialize(config.PersistencePath, MESSAGING_SUBDIRECTORY, false, false, oipBrokerId);
        }

        /// <summary>Renews this broker's mark in its store.</summary>
        public virtual void Ping() {
            mPerMan.StoreBrokerMark();
        }

        /// <summary>Whether the server at the ServiceUrl accepts a connection.</summary>
        public virtual bool IsNetworkAvailable() {
            // A malformed ServiceUrl throws here, outside the try, so the caller gets the
            // exception instead of false.
            Uri url = new Uri(mOIPConfiguration.ServiceUrl);
            using (TcpClient client = new TcpClient()) {
                try {
                    // Wait returns false if no connection is made within 5000 ms. A failed connect
                    // surfaces from Wait as an exception and is caught below. Disposing the client
                    // closes the socket either way.
                    return client.ConnectAsync(url.Host, url.Port).Wait(NETWORK_CHECK_TIMEOUT_MILLIS);
                } catch (Exception e) {
                    logger.Trace("Server " + url + " not reachable: " + e.Message);
                    return false;
                }
            }
        }

        /// <summary>Sends the bundle's messages to the server.</summary>
        /// <returns>one response for each message</returns>
        public virtual SpcfList<IMessageResponse> SendReceiveMessages(ISendMessagesListener listener,
            IClientContext cc, BundleImpl bundle) {
            // Checked before any action is built, so a failed check sends nothing.
            AssertUsageEnabled();
            MessageCrudAction action = MessagingActionFactory.CreateMessageCrudAction();
            action.ClientContext = cc;
            action.ServiceUrl = mOIPConfiguration.ServiceUrl;
            // The create path builds one response per message, in the order of bundle.Messages,
            // each carrying that message's id; the cast below reads that list.
            action.CrudType = MessageCrudAction.CRUD_CREATE;
            action.SendableMessages = bundle.Messages;
            action.Perform();
            return (SpcfList<IMessageResponse>)action.ResponseObject;
        }

        /// <summary>Receives the messages of each channel asked for, leaving out those in the message history,
        /// and records the ids received there.</summary>
        /// <param name="limit">at most this many messages a channel; 0 for all</param>
        public virtual IGetMessagesResponse GetMessages(IGetMessagesListener listener, IClientContext cc,
            SpcfList<IChannelMessagesRequest> channelRequests, int limit, bool twoPhaseDelivery) {
            AssertUsageEnabled();
            GetMessagesResponseImpl response = new GetMessagesResponseImpl();
            // The proxy is called directly here, not through an action, once per requested
            // channel.
            IMessagingServiceWse serv = new Msg.Gen.MessagingServiceWseWrapper();
            serv.Url = mOIPConfiguration.ServiceUrl;

            foreach (IChannelMessagesRequest request in channelRequests) {
                string channel = request.ChannelName;
                // The channel's history ids become the exclusion list, so messages already
                // received are not delivered again; a history of {a, b} sends [a, b].
                SpcfCollection<string> history = mMessageHistory.GetAllMessageIds(channel);
                string[] excludeIds = new string[history.Size];
                int i = 0;
                foreach (string id in (SpcfCollectionIterable<string>)history) {
                    excludeIds[i++] = id;
                }

                Message[] wireMessages = null;
                try {
                    wireMessages = serv.getMessages(channel, limit, twoPhaseDelivery, excludeIds);
                } catch (WebException we) {
                    ExceptionTranslatorSpecific.TranslateWebException(we);
                } catch (SoapException sex) {
                    SoapExceptionTranslator sext = new SoapExceptionTranslator(sex);
                    if (sex.Detail != null)
                        sext.XMLString = sex.Detail.InnerXml;
                    // The prefix names the channel, so the error shows which of several requested
                    // channels failed.
                    sext.PrependMessage("Unable to get messages of channel " + channel + " from server.");
                    sext.ThrowTranslatedException();
                }

                // A null array counts as no messages, both here and in the loop below.
                logger.Debug("Received " + (wireMessages == null ? 0 : wireMessages.Length) + " messages on channel " + channel);
                foreach (Message wire in wireMessages ?? new Message[0]) {
                    ReceivedMessageImpl received = PublicServiceUtilSpecific.GenerateReceivedMessageFromWire(wire);
                    // The id is recorded as soon as the message is converted, so a later call
                    // excludes it; with history {a, b} and c returned, the history becomes {a, b,
                    // c}.
                    mMessageHistory.AddMessage(channel, received.MessageId);
                    // Messages of every channel go into this one response.
                    response.Add(received);
                }
            }
            return response;
        }

        /// <summary>The server's info as name/value pairs, plus server.url.</summary>
        public virtual SpcfMap<string, string> LoadServerInfo() {
            ServerInfoAction action = MessagingActionFactory.CreateServerInfoAction();
            action.ServiceUrl = mOIPConfiguration.ServiceUrl;
            action.Perform();
            return action.ResponseObjectSpecific;
        }

        /// <summary>Drops from the message history of each channel over the job's threshold the ids the
        /// server no longer holds.</summary>
        public virtual void PruneMessageHistory(PruneMessageHistoryJob job) {
            MessageUtilAction action = MessagingActionFactory.CreateMessageUtilAction();
            action.ServiceUrl = mOIPConfiguration.ServiceUrl;
            action.UtilType = MessageUtilAction.UTIL_PRUNE_MESSAGE_LIST;
            // The action gets this broker's own history object, so pruning changes the history
            // that GetMessages reads.
            action.MsgHistory = mMessageHistory;
            action.HistorySizeThreshold = job.HistorySizeThreshold;
            action.Perform();
        }

        public virtual int ClearMessageHistory(IGetMessagesResponse response) {
            // Counts only ids that were actually removed: for a response of three messages, two of
            // them still in history, it returns 2. Removed ids are no longer excluded by the next
            // GetMessages.
            int count = 0;
            foreach (ReceivedMessageImpl message in response.ReceivedMessages) {
                if (mMessageHistory.RemoveMessage(message.DeliveryDescription.ChannelName, message.MessageId)) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>The ids of the messages received, per channel.</summary>
        public virtual MessageHistory MsgHistory {
            // Returns the live history, not a copy.
            get { return mMessageHistory; }
        }
    }
}
