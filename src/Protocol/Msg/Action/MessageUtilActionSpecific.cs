/*
 * Carries out each message utility operation chosen by MessageUtilAction.InternalPerform as one
 * web-service call. Suspend, suspension query, status and stage transition go through the message
 * manager service, and list pruning goes through the messaging service. Each method reads the
 * inputs already set on the base properties, builds the request object, and then returns early in
 * stub mode without contacting the server. Results are written back into the base response fields
 * or MessageIds, which the base class reads after the call. Web errors are passed to
 * ExceptionTranslatorSpecific, and SOAP faults are mapped to client exceptions by matching the
 * server-side exception class name.
 */
using System;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core.Util;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr;
using System.Web.Services.Protocols;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action
{
    /// <summary>
    ///  This class handles all of the MessageUtilActions
    /// </summary>
    internal class MessageUtilActionSpecific : MessageUtilAction
    {
        private static
        SpcfLogger logger = SpcfLogManager.GetLogger(typeof (MessageUtilActionSpecific));


        /// <summary>
        /// Implements suspendMessage() method
        /// </summary>
        protected override void PerformSetSuspendMessage()
        {
            // Now the essential params
            string msgId = MessageId;
            // True asks the server to suspend the message and false asks it to lift the
            // suspension.
            bool newValue = UpdateSuspendedValue;

            // Proceed with constructing the specific action.
            IMessageManagerServiceWse serv = new Gen.MessageManagerServiceWseWrapper();
            serv.Url = mServiceUrl;

            suspendMessage method = new suspendMessage();
            method.String_1 = msgId;
            method.boolean_1 = newValue;

            try
            {
                // The stub check sits after the request is built, so stub mode still runs the same
                // input handling but sends nothing.
                if (mInStubMode)
                {
                    return;
                }
                serv.suspendMessage(method);

            }
            catch (System.Net.WebException we)
            {
                ExceptionTranslatorSpecific.TranslateWebException(we);
            }
            catch (SoapException sex)
            {
                // The fault detail XML, when present, is given to the translator before any of its
                // members are read.
                SoapExceptionTranslator sext = new SoapExceptionTranslator(sex);
                if (sex.Detail != null)
                    sext.XMLString = sex.Detail.InnerXml;
                // This doesn't seem to be used...
                Exception genericException = sext.TranslatedException;

                // A substring match is used, so a namespace-qualified server class name still
                // matches.
                if (sext.ClassName.Contains("MessageDoesNotExistException"))
                {
                    throw new InvalidParameterException("MessageId not found.",
                                                        sext.TranslatedException);
                }
                // Faults that match no known class are rethrown as their translated exception with
                // this text prepended.
                String msg = "Unknown error changing message suspension.";
                sext.PrependMessage(msg);
                sext.ThrowTranslatedException();
            }
        }

        /// <summary>
        /// Implements isMessageSuspended() method
        /// </summary>
        protected override void PerformGetSuspendMessage()
        {
            string msgId = MessageId;
            // Proceed with constructing the specific action.
            IMessageManagerServiceWse serv = new Gen.MessageManagerServiceWseWrapper();
            serv.Url = mServiceUrl;

            isMessageSuspended method = new isMessageSuspended();
            method.String_1 = msgId;

            try
            {
                if (mInStubMode)
                {
                    // Stub mode always reports the message as not suspended.
                    mResponseIsSuspended = false;
                    return;
                }
                isMessageSuspendedResponse result = serv.isMessageSuspended(method);
                // ResponseIsSuspended returns this value once Perform has finished.
                mResponseIsSuspended = result.result;
            }
            catch (System.Net.WebException we)
            {
                ExceptionTranslatorSpecific.TranslateWebException(we);
            }
            catch (SoapException sex)
            {
                SoapExceptionTranslator sext = new SoapExceptionTranslator(sex);
                if (sex.Detail != null)
                    sext.XMLString = sex.Detail.InnerXml;
                // This doesn't seem to be used...
                Exception genericException = sext.TranslatedException;

                if (sext.ClassName.Contains("MessageDoesNotExistException"))
                {
                    throw new InvalidParameterException("MessageId not found.",
                                                        sext.TranslatedException);
                }
                String msg = "Unknown error determining if message is suspended.";
                sext.PrependMessage(msg);
                sext.ThrowTranslatedException();
            }
        }

        protected override void PerformGetMessageStatus()
        {
            IMessageManagerServiceWse serv = new Gen.MessageManagerServiceWseWrapper();
            serv.Url = mServiceUrl;

            Gen.MessageMgr.getMessageState method = new Gen.MessageMgr.getMessageState();
            method.String_1 = MessageId;

            try
            {
                if (mInStubMode)
                {
                    // The stub answer is STATUS_COMPLETE rather than STATUS_DO_NOT_EXIST, so the
                    // caller's not-found check passes in stub mode.
                    mResponseGetStatus = MessageStatusEnum.STATUS_COMPLETE;
                    return;
                }
                Gen.MessageMgr.getMessageStateResponse result = serv.getMessageState(method);
                // The server's state value is mapped to MessageStatusEnum here, and
                // InternalPerform throws InvalidParameterException if the result is
                // STATUS_DO_NOT_EXIST.
                mResponseGetStatus = EnumHelper.ValueOfMessageStatus(result.result);
            }
            catch (System.Net.WebException we)
            {
                ExceptionTranslatorSpecific.TranslateWebException(we);
            }
            catch (SoapException sex)
            {
                SoapExceptionTranslator sext = new SoapExceptionTranslator(sex);
                if (sex.Detail != null)
                    sext.XMLString = sex.Detail.InnerXml;
                // This doesn't seem to be used...
                Exception genericException = sext.TranslatedException;

                // Transient server faults become TransientMessagingException, so callers can tell
                // them apart from bad input.
                if (sext.ClassName.Contains("TransientServerException"))
                {
                    throw new TransientMessagingException(sex.Message, sext.TranslatedException);
                }
                if (sext.ClassName.Contains("MessageDoesNotExistException"))
                {
                    throw new InvalidParameterException("Message ID not found.",
                                                        sext.TranslatedException);
                }
                if (sext.ClassName.Contains("DuplicateIDException"))
                {
                    throw new InvalidParameterException("Duplicate Message IDs.",
                                                        sext.TranslatedException);
                }

                String msg = "Unknown error transitioning message stages.";
                sext.PrependMessage(msg);
                sext.ThrowTranslatedException();
            }
        }

        protected override void PerformTransitionMessagesStage()
        {
            IMessageManagerServiceWse serv = new Gen.MessageManagerServiceWseWrapper();
            serv.Url = mServiceUrl;

            // MessageIds must be set before Perform, since a null list fails here before any
            // request is built.
            SpcfArrayList<string> localIds = MessageIds;
            String[] messageIdParam = new String[localIds.Size];
            for (int i = 0; i < localIds.Size; i++)
            {
                 messageIdParam[i] = localIds.GetItem(i);
            }
            // The base default is -1, which is sent as is if no stage was set.
            int msgStg = UpdateStageValue;

            Gen.MessageMgr.transitionMessages method = new Gen.MessageMgr.transitionMessages();
            method.String_1 = messageIdParam;
            // The service takes the stage as a short, so the int value is narrowed here.
            method.Short_1 = (short)msgStg;

            try
            {
                if (mInStubMode)
                {
                    return;
                }
                serv.transitionMessages(method);
            }
            catch (System.Net.WebException we)
            {
                ExceptionTranslatorSpecific.TranslateWebException(we);
            }
            catch (SoapException sex)
            {
                SoapExceptionTranslator sext = new SoapExceptionTranslator(sex);
                if (sex.Detail != null)
                    sext.XMLString = sex.Detail.InnerXml;
                // This doesn't seem to be used...
                Exception genericException = sext.TranslatedException;

                if (sext.ClassName.Contains("TransientServerException"))
                {
                    throw new TransientMessagingException(sex.Message, sext.TranslatedException);
                }
                if (sext.ClassName.Contains("MessageDoesNotExistException"))
                {
                    throw new InvalidParameterException("Message ID not found.",
                                                        sext.TranslatedException);
                }
                if (sext.ClassName.Contains("DuplicateIDException"))
                {
                    throw new InvalidParameterException("Duplicate Message IDs.",
                                                        sext.TranslatedException);
                }
                String msg = "Unknown error transitioning message stages.";
                sext.PrependMessage(msg);
                sext.ThrowTranslatedException();
            }
        }

        protected override void PerformPruneMessageList()
        {
            // Pruning uses the messaging service, not the message manager service used by the
            // other operations.
            IMessagingServiceWse serv = new Gen.MessagingServiceWseWrapper();
            serv.Url = mServiceUrl;

            //convert local message id list to array list for server
            string[] msgIdList = new string[mMessageIds.Size];
            // The current MessageIds are copied into an array here, because the list is replaced
            // just below.
            for (int i = 0; i < mMessageIds.Size; i++)
            {
                msgIdList[i] = mMessageIds.GetItem(i);
            }

            //clear message list
            mMessageIds = SpcfFactory.Instance.CreateArrayList<string>();
            
            // MessageIds is emptied before the call and is refilled only from the server's reply.
            // In stub mode, or when an error is translated, it therefore stays empty when control
            // returns to the caller.
            try
            {
                if (mInStubMode)
                {
                    return;
                }
                // The returned array replaces the request array. InternalPerformPruneMessageList
                // then removes from local history every submitted ID that is missing from it; for
                // example, sending {a, b, c} and getting back {c} removes a and b for that
                // channel.
                msgIdList = serv.pruneMessageList(msgIdList);

                //convert msg id array list to local message id list
                foreach (string temp in msgIdList)
                {
                    // Refilling MessageIds is how the result reaches
                    // InternalPerformPruneMessageList, which reads the property right after this
                    // call.
                    mMessageIds.Add(temp);
                }
            }
            catch (System.Net.WebException we)
            {
                ExceptionTranslatorSpecific.TranslateWebException(we);
            }
            catch (SoapException sex)
            {
                SoapExceptionTranslator sext = new SoapExceptionTranslator(sex);
                if (sex.Detail != null)
                    sext.XMLString = sex.Detail.InnerXml;
                Exception genericException = sext.TranslatedException;

                // Only transient faults get their own exception type here; all other faults are
                // rethrown through the translator.
                if (sext.ClassName.Contains("TransientServerException"))
                {
                    throw new TransientMessagingException(sex.Message, sext.TranslatedException);
                }
                String msg = "Unknown error pruning message list.";
                sext.PrependMessage(msg);
                sext.ThrowTranslatedException();
            }
        }
    }
}
