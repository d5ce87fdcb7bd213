using System;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using System.Web.Services.Protocols;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action
{
    /// <summary>
    /// Container for message util operations.
    /// </summary>
    public abstract class MessageUtilAction : AbstractMessagingAction, IMessageUtilAction
    {
        public virtual string MessageId
        {
            set { mMessageId = value; }
            get { return mMessageId; }
        }

        public virtual SpcfArrayList<string> MessageIds
        {
            set { mMessageIds = value; }
            get { return mMessageIds; }
        }

        public virtual MessageHistory MsgHistory
        {
            set { mMessageHistory = value; }
            get { return mMessageHistory; }
        }

        public virtual int HistorySizeThreshold
        {
            set { mMessageHistoryThresholdSize = value; }
            get { return mMessageHistoryThresholdSize; }
        }

        public virtual bool RequireAuthServer
        {
            set { mRequireAuthServer = value; }
            get { return mRequireAuthServer; }
        }

        /// <summary>
        /// Returns mResponse when it is set, otherwise the boxed status. The status is never null,
        /// because the constructor gives it STATUS_DO_NOT_EXIST.
        /// </summary>
        public virtual Object ResponseObjectSpecific
        {
            get
            {
                if (mResponse != null)
                {
                    return mResponse;

                }
                return mResponseGetStatus;

            }
        }

        /// <summary>
        /// Unlike ResponseObjectSpecific, this returns only mResponse, which may be null.
        /// </summary>
        public override object ResponseObject
        {
            get { return mResponse; }
        }

        public virtual MessageStatusEnum ResponseGetStatus
        {
            get { return mResponseGetStatus; }
        }

        public virtual bool ResponseIsSuspended
        {
            get { return mResponseIsSuspended; }
        }

        public virtual int UpdateStageValue
        {
            set { mNewStageValue = value; }
            get { return mNewStageValue; }
        }

        public virtual bool UpdateSuspendedValue
        {
            set { mNewSuspendValue = value; }
            get { return mNewSuspendValue; }
        }

        public virtual string UtilType
        {
            set { mUtilType = value; }
            get { return mUtilType; }
        }

        public const string UTIL_SUSPEND = "Suspend";
        public const string UTIL_IS_SUSPEND = "IsSuspend";
        public const string UTIL_TRANSITION_STAGE = "TransitionStage";
        public const string UTIL_GET_STATUS = "GetStatus";
        public const string UTIL_PRUNE_MESSAGE_LIST = "PruneMessageList";

        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof (MessageUtilAction));

        /// <summary>
        /// The type of operation this action is performing.
        /// </summary>
        protected string mUtilType;

        /// <summary>
        /// The target message's ID.
        /// </summary>
        protected string mMessageId;

        /// <summary>
        /// IDs of the messages handled by the operation.
        /// </summary>
        protected SpcfArrayList<string> mMessageIds;

        /// <summary>
        /// Reference to messahe history object incharge of handling local parameters.
        /// </summary>
        protected MessageHistory mMessageHistory;

        /// <summary>
        /// Sets the message-list threashold for prune as local parameter.
        /// </summary>
        protected int mMessageHistoryThresholdSize;

        /// <summary>
        /// Variable represents the response that should be returned given the nature of the
        /// operation.
        /// </summary>
        protected Object mResponse;

        /// <summary>
        /// Whether the message is suspended.
        /// Parameter used mostly with IS_SUSPEND operation
        /// </summary>
        protected bool mResponseIsSuspended;


        /// <summary>
        /// Determines the statue of the message.
        /// Parameter used mostly with GET_STATUS operation
        /// </summary>
        protected MessageStatusEnum mResponseGetStatus;

        /// <summary>
        /// Determines the new status of focused message.
        /// </summary>
        protected bool mNewSuspendValue;
        protected bool mRequireAuthServer = true;

        /// <summary>
        /// Determines the stage to transition messages to.
        /// </summary>
        protected int mNewStageValue = -1;


        /// <summary>
        /// Basic ctor.
        /// </summary>
        public MessageUtilAction()
        {
            // This starting value lets InternalPerform tell when a GetStatus call found no
            // message. The status has to be set by the subclass for the check to pass.
            mResponseGetStatus = MessageStatusEnum.STATUS_DO_NOT_EXIST;
        }

        protected override void InternalPerform()
        {
            // A missing type throws before dispatch. The comparisons below are ordinal and
            // case-sensitive, so only the exact UTIL_ constants match.
            if (mUtilType == null)
            {
                throw new InternalDataException("MessageUtilAction has no UtilType specified.");
            }

            if (mUtilType.Equals(UTIL_SUSPEND))
            {
                PerformSetSuspendMessage();
            }
            else if (mUtilType.Equals(UTIL_IS_SUSPEND))
            {
                PerformGetSuspendMessage();
            }
            else if (mUtilType.Equals(UTIL_TRANSITION_STAGE))
            {
                PerformTransitionMessagesStage();
            }
            else if (mUtilType.Equals(UTIL_PRUNE_MESSAGE_LIST))
            {
                InternalPerformPruneMessageList();
            }
            else if (mUtilType.Equals(UTIL_GET_STATUS))
            {
                PerformGetMessageStatus();
                // A status still at STATUS_DO_NOT_EXIST becomes InvalidParameterException naming
                // GetMessageStatus.MessageId.
                if (ResponseGetStatus == MessageStatusEnum.STATUS_DO_NOT_EXIST)
                {
                    String msg = "Server could not find a message matching the provided MessageId value.";
                    throw new InvalidParameterException(msg, "GetMessageStatus.MessageId");
                }
            }
            else
            {
                throw new InvalidParameterException("Unrecognized utilType " + mUtilType);
            }
        }

        /// <summary>
        /// method to handle prune message list.
        /// Calls server to prune message history list in Client-API server.
        /// </summary>

        private void InternalPerformPruneMessageList()
        {
            SpcfCollection<string> clients = mMessageHistory.AllChannelNameList;
            foreach (string channel in (SpcfCollectionIterable<string>) clients)
            {
                SpcfCollection<string> msgList = mMessageHistory.GetAllMessageIds(channel);
                // Only channels with strictly more ids than the threshold are pruned. With a
                // threshold of 100, a channel holding exactly 100 ids is skipped.
                if (msgList.Size > HistorySizeThreshold)
                {
                    // The ids are copied because PerformPruneMessageList replaces MessageIds. The
                    // copy is what the result is compared against afterwards.
                    SpcfArrayList<string> msgIdList = SpcfArrayList<object>.CreateInstance<string>();
                    foreach ( string tempId in (SpcfCollectionIterable<string>)msgList )
                    {
                        msgIdList.Add(tempId);
                    }

                    MessageIds = msgIdList; //local variable

                    try
                    {
                        PerformPruneMessageList();
                        // After the call, MessageIds holds only the ids the server returned. Ids
                        // sent but not returned are dropped from the history: sending a, b, c and
                        // getting back a, c removes b. In stub mode the returned list is empty, so
                        // every id of the channel is removed.
                        SpcfArrayList<string> responseMsgIdList = MessageIds;
                        // Equal sizes are taken to mean nothing was pruned, and the history is
                        // left as is.
                        if (msgIdList.Size != responseMsgIdList.Size)
                        {
                            msgIdList.RemoveAll(responseMsgIdList);
                            if (msgIdList.Size > 0)
                            {
                                foreach ( string tempId in (SpcfCollectionIterable<string>)msgIdList )
                                {
                                    mMessageHistory.RemoveMessage(channel, tempId);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one channel is logged and its history kept unchanged. The
                        // loop then goes on with the next channel.
                        logger.Debug("Exception in pruneMessageList action on channel : " + channel + " - " +
                                     ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates out to subclasses for message suspension specifics.
        /// </summary>
        protected abstract void PerformSetSuspendMessage();

        /// <summary>
        /// Delegates out to subclasses for message suspension specifics.
        /// </summary>
        protected abstract void PerformGetSuspendMessage();

        /// <summary>
        /// Delegates out to subclasses for message transition specifics.
        /// </summary>
        protected abstract void PerformTransitionMessagesStage();

        /// <summary>
        /// Delegates out to subclasses for message status specifics.
        /// </summary>
        protected abstract void PerformGetMessageStatus();

        /// <summary>
        /// Delegates out to subclasses for message list pruning specifics.
        /// </summary>
        protected abstract void PerformPruneMessageList();
    }
}
