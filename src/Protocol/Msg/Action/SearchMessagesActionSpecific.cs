/*
 * Looks up one message on the server by its id through the MessageManagerService proxy. The
 * outcome is stored as zero or one ISendableMessage in mResponseMessages. InternalPerform does the
 * whole job and requires its criteria to be a FindByIdCriteria. Web and SOAP failures are
 * translated into the client's own exceptions, the SOAP ones with the detail XML and a search
 * prefix.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Util;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Criteria;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Specific;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action
{
    /// <summary>
    /// Finds a message by its id through the MessageManagerService getMessage call.
    /// </summary>
    internal class SearchMessagesActionSpecific : SearchMessagesAction
    {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof (SearchMessagesActionSpecific));

        protected override void InternalPerform()
        {
            // A direct cast, so any other criteria type throws InvalidCastException here.
            FindByIdCriteria criteria = (FindByIdCriteria) mCriteria;
            IMessageManagerServiceWse serv = new Gen.MessageManagerServiceWseWrapper();
            serv.Url = mServiceUrl;

            getMessage method = new getMessage();
            method.String_1 = criteria.Id;

            try
            {
                // In stub mode it returns before calling the server, leaving mResponseMessages as
                // it was.
                if (mInStubMode)
                {
                    return;
                }
                getMessageResponse result = serv.getMessage(method);
                SendableMessageImpl found = MessageManagerServiceUtilSpecific.GenerateLocalMessageFromWire(result.result);
                logger.Debug("Search " + criteria + " found " + (found == null ? "nothing" : found.MessageId));
                // A null result gives an empty array rather than null: an unknown id yields length
                // 0 and a known one yields length 1.
                mResponseMessages = found == null ? new ISendableMessage[0] : new ISendableMessage[] { found };
            }
            catch (WebException we)
            {
                ExceptionTranslatorSpecific.TranslateWebException(we);
            }
            catch (SoapException sex)
            {
                SoapExceptionTranslator sext = new SoapExceptionTranslator(sex);
                if (sex.Detail != null)
                    sext.XMLString = sex.Detail.InnerXml;
                sext.PrependMessage("Unable to search messages on server.");
                sext.ThrowTranslatedException();
            }
        }
    }
}
