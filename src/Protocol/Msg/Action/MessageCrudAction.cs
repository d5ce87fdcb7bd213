using System;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action
{
    /// <summary>
    /// Container for message create, update and delete operations.
    /// </summary>
    public abstract class MessageCrudAction : AbstractMessagingAction
    {
        public virtual string CrudType
        {
            set { mCrudType = value; }
            get { return mCrudType; }
        }

        public virtual SpcfList<ISendableMessage> SendableMessages
        {
            set { mSendableMessages = value; }
            get { return mSendableMessages; }
        }

        public virtual string MessageId
        {
            set { mMessageId = value; }
            get { return mMessageId; }
        }

        /// <summary>
        /// One IMessageResponse for each message created or updated.
        /// </summary>
        public override object ResponseObject
        {
            get { return mResponse; }
        }

        public const string CRUD_CREATE = "Create";
        public const string CRUD_UPDATE = "Update";
        public const string CRUD_DELETE = "Delete";

        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof (MessageCrudAction));

        /// <summary>
        /// The type of operation this action is performing.
        /// </summary>
        protected string mCrudType;

        /// <summary>
        /// The messages to create or update.
        /// </summary>
        protected SpcfList<ISendableMessage> mSendableMessages;

        /// <summary>
        /// The ID of the message to delete.
        /// </summary>
        protected string mMessageId;

        protected SpcfArrayList<IMessageResponse> mResponse;

        protected override void InternalPerform()
        {
            if (mCrudType == null)
            {
                throw new InternalDataException("MessageCrudAction has no CrudType specified.");
            }

            if (mCrudType.Equals(CRUD_CREATE) || mCrudType.Equals(CRUD_UPDATE))
            {
                if (mCrudType.Equals(CRUD_CREATE))
                {
                    PerformCreate();
                }
                else
                {
                    PerformUpdate();
                }
                mResponse = new SpcfArrayList<IMessageResponse>();
                foreach (ISendableMessage message in mSendableMessages)
                {
                    mResponse.Add(new MessageResponseImpl(message.MessageId));
                }
                logger.Debug(mCrudType + " of " + mResponse.Size + " messages done");
            }
            else if (mCrudType.Equals(CRUD_DELETE))
            {
                PerformDelete();
            }
            else
            {
                throw new InvalidParameterException("Unrecognized crudType " + mCrudType);
            }
        }

        /// <summary>
        /// Delegates out to subclasses for sending new messages.
        /// </summary>
        public abstract void PerformCreate();

        /// <summary>
        /// Delegates out to subclasses for replacing messages on the server.
        /// </summary>
        public abstract void PerformUpdate();

        /// <summary>
        /// Delegates out to subclasses for deleting a message on the server.
        /// </summary>
        public abstract void PerformDelete();
    }
}
