/*
 * Sends create, update and delete requests for messages to SOAP services and turns their faults
 * into client exceptions. Create and update check that there are sendable messages, translate each
 * local SendableMessageImpl into the wire type the target service expects, and send them all in
 * one call. Delete sends only the message id. In stub mode everything is still built but the
 * service call is skipped. WebExceptions go to ExceptionTranslatorSpecific, and SoapExceptions are
 * sorted by the fault class name their translator reports.
 */
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Util;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Specific;
using System.Net;
using System.Collections.Generic;
using System;
using Intuit.Spc.Foundations.Portability.Util;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Web.Services.Protocols;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action {
/// <summary>
/// This is a specific implementation class which contain platform dependent code.
/// </summary>
internal class MessageCrudActionSpecific : MessageCrudAction {

	/// <summary>
	/// Static, so it is shared by every instance; it is used only for debug traces of message
	/// counts and ids.
	/// </summary>
	private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof (MessageCrudActionSpecific));

	/// <summary>
	/// Precondition: SendableMessages must be non-null and non-empty, otherwise
	/// InternalDataException is thrown before any service object exists. Uses the messaging service
	/// and the Gen.Message wire types.
	/// </summary>
	public override void PerformCreate() {
		if(SendableMessages == null || SendableMessages.Size == 0) {
			throw new InternalDataException("No SendableMessages to send in MessageCrudSpecific");
		}

		IMessagingServiceWse service = new MessagingServiceWseWrapper ();
		service.Url = mServiceUrl;

		// Sized to SendableMessages.Size and filled by a running index, so the wire array keeps
		// the collection's iteration order; each element must be a SendableMessageImpl or the
		// foreach cast throws InvalidCastException.
		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Message [] messageList = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Message[SendableMessages.Size];

		logger.Debug("Specific class sending " + SendableMessages.Size + " messages");
		int i = 0;
		foreach(SendableMessageImpl localSendable in SendableMessages) {
			global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Message wireMessage = GenerateMsgObjsWireMessageFromLocal(localSendable);
			messageList[i++] = wireMessage;
			logger.Debug("Translated message " + localSendable.MessageId);
		}

		try {


			// The stub check sits after translation, so translation errors still surface in stub
			// mode while the network call does not happen.
			if(mInStubMode)
				return;


			service.sendMessages(messageList);

		} catch(WebException webException) {

			// Nothing follows this call in the method, so any exception a caller sees for a
			// transport failure must come from the translator.
			ExceptionTranslatorSpecific.TranslateWebException(webException);

		} catch (SoapException soapException) {

			SoapExceptionTranslator soapTranslated = new SoapExceptionTranslator(soapException);

			// Detail is optional on a SoapException; its inner XML is handed to the translator
			// only when it is present.
			if(soapException.Detail != null)
				soapTranslated.XMLString = soapException.Detail.InnerXml;



			// It is a transient exception caused by cluster-awareness.
			if(soapTranslated.ClassName.Contains("TransientServerException")) {

				// ClassName is matched by substring, and the transient test runs before the
				// invalid-messages test, so a name containing both takes this branch.
				logger.Debug("PerformCreate received TransientServerException. Rethrowing.");

				// The SOAP message text becomes the new exception's message, and the translated
				// server exception is kept as the inner exception.
				throw new TransientMessagingException(soapException.Message, soapTranslated.TranslatedException);

			}
			// It is some other server exception that has been marshalled up via the invalid input exception
			else if(soapTranslated.ClassName.Contains("InvalidMessagesException")) {

				string exceptionMessage = "The message(s) could not be sent because there are problems with the message(s).";
				// The caller gets a fixed message, and the server's own detail survives only in
				// the inner exception.
				throw new InvalidParameterException(exceptionMessage, soapTranslated.TranslatedException);

			} else {

				// For every other fault the prefix is added to the translated exception, and the
				// translator is left to throw it.
				string prependMessage = "Unable to send message(s) to server.";
				soapTranslated.PrependMessage(prependMessage);
				soapTranslated.ThrowTranslatedException();
			}
		}
	}

	/// <summary>
	/// Same flow as PerformCreate, but it calls the message-manager service with Gen.MessageMgr
	/// wire types. Unlike create, its transient branch is not logged.
	/// </summary>
	public override void PerformUpdate() {
		if(SendableMessages == null || SendableMessages.Size == 0) {
			throw new InternalDataException("No SendableMessages to send in MessageCrudSpecific");
		}

		IMessageManagerServiceWse service = new MessageManagerServiceWseWrapper();

		service.Url = mServiceUrl;

		// updateMessages takes the MessageMgr variant of Message, so
		// GenerateMsgMgrObjsWireMessageFromLocal is used rather than the create translator.
		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Message [] messageList = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Message[SendableMessages.Size];

		logger.Debug("Specific class sending " + SendableMessages.Size + " messages");
		int i = 0;
		foreach(SendableMessageImpl localSendable in SendableMessages) {
			global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Message wireMessage = GenerateMsgMgrObjsWireMessageFromLocal(localSendable);
			messageList[i++] = wireMessage;
			logger.Debug("Translated message " + localSendable.MessageId);
		}

		try {

			if(mInStubMode)
				return;


			service.updateMessages(messageList);

		} catch(WebException webException) {

			ExceptionTranslatorSpecific.TranslateWebException(webException);

		} catch (SoapException soapException) {

			SoapExceptionTranslator soapTranslated = new SoapExceptionTranslator(soapException);

			if(soapException.Detail != null)
				soapTranslated.XMLString = soapException.Detail.InnerXml;


			// It is a transient exception caused by cluster-awareness.
			if(soapTranslated.ClassName.Contains("TransientServerException")) {
				throw new TransientMessagingException(soapException.Message, soapTranslated.TranslatedException);
			}
			// It is some other server exception that has been marshalled up via the invalid input exception
			else if(soapTranslated.ClassName.Contains("InvalidMessagesException")) {

				string exceptionMessage = "The message(s) could not be updated because there are problems with the message(s).";
				throw new InvalidParameterException(exceptionMessage, soapTranslated.TranslatedException);

			} else {

				string prependMessage = "Unable to update message(s) on server.";
				soapTranslated.PrependMessage(prependMessage);
				soapTranslated.ThrowTranslatedException();
			}
		}
	}

	/// <summary>
	/// Needs only MessageId; SendableMessages is not read. There is no invalid-messages branch, so
	/// any non-transient fault gets the generic translation.
	/// </summary>
	public override void PerformDelete() {
		if(MessageId == null) {
			throw new InternalDataException("No MessageId to delete in MessageCrudActionSpecific");
		}

		IMessageManagerServiceWse service = new MessageManagerServiceWseWrapper();

		service.Url = mServiceUrl;

		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.deleteMessage deleteMessage  = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.deleteMessage();
		// The generated request carries the id to delete in its String_1 field.
		deleteMessage.String_1=MessageId;
		try {

			if(mInStubMode)
				return;


			service.deleteMessage(deleteMessage);

		} catch(WebException webException) {

			ExceptionTranslatorSpecific.TranslateWebException(webException);

		} catch (SoapException soapException) {

			SoapExceptionTranslator soapTranslated = new SoapExceptionTranslator(soapException);

			if(soapException.Detail != null)
				soapTranslated.XMLString = soapException.Detail.InnerXml;




			// It is a transient exception caused by cluster-awareness.
			if(soapTranslated.ClassName.Contains("TransientServerException")) {
				throw new TransientMessagingException(soapException.Message, soapTranslated.TranslatedException);
			} else {

				string prependMessage = "Unable to delete message on server.";
				soapTranslated.PrependMessage(prependMessage);
				soapTranslated.ThrowTranslatedException();
			}
		}
	}



	/// <summary>
	/// Builds a Gen.Message wire message from a local message: delivery directives, the id, the
	/// suspended flag, and a payload with properties, checksum and encoding label.
	/// </summary>
	protected global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Message GenerateMsgObjsWireMessageFromLocal(SendableMessageImpl local) {

		DeliveryDirectivesImpl dd = local.DeliveryDirectives;

		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.DeliveryDirectives remoteDeliveryDirectives = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.DeliveryDirectives();

		remoteDeliveryDirectives.channelName = dd.Channel;

		// -1 means no stage and is sent as null. Any other value is cast to short, so stage 3 goes
		// out as (short)3.
		if(dd.MessageStage == -1) {
			remoteDeliveryDirectives.messageStage = null;
		} else {
			remoteDeliveryDirectives.messageStage = (short) dd.MessageStage;
		}

		// DEFAULT priority is sent as null; any other priority is sent as its enum member name
		// through ToString.
		if(dd.Priority == PriorityEnum.DEFAULT) {
			remoteDeliveryDirectives.priority = null;
		} else {
			remoteDeliveryDirectives.priority = dd.Priority.ToString();
		}

		// Both dates pass through the same calendar-to-DateTime conversion in
		// TranslationUtilSpecific.
		remoteDeliveryDirectives.startDate = TranslationUtilSpecific.TranslateSpcfCalendarToDateTime(dd.StartDate);
		remoteDeliveryDirectives.expireDate = TranslationUtilSpecific.TranslateSpcfCalendarToDateTime(dd.ExpireDate);

		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Message remoteMessage = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Message();

		remoteMessage.messageId = local.MessageId;
		// The description is always sent as an empty string, never null.
		remoteMessage.description = "";

		remoteMessage.deliveryDirectives = remoteDeliveryDirectives;

		// NOTE if this if statement is logically simplified, it may break suspend/unsuspend functionality.
		if(local.IsSuspended()) {
			remoteMessage.suspended = true;
		} else {
			remoteMessage.suspended = false;
		}

		// Payload
		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Payload remotePayload = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.Payload();

		// The payload content is taken directly from the local payload, without any conversion
		// here.
		remotePayload.data = local.Payload.PayloadContent;

		// Properties
		List<global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.PayloadProperty> wireProperties = new List<global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.PayloadProperty>();

		// Properties go out in PropertyKeysOrdered order, and each value is looked up by key. For
		// example, keys [a, b] yield a two-element array with a first and b second; with no keys
		// the array is empty, not null.
		ISpcfIterator<string> iterator = local.Payload.PropertyKeysOrdered.Iterator;
		while (iterator.HasNext()) {
			string key = iterator.Next();
			global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.PayloadProperty property = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message.PayloadProperty();
			property.name = key;
			property.value = local.Payload.Properties.GetItem(key);
			wireProperties.Add(property);
		}

		remotePayload.properties = wireProperties.ToArray();

		// The checksum is computed from the whole local payload, not from the wire object built
		// here.
		remotePayload.checksum = TranslationUtilSpecific.CalculateChecksumForPayloadImpl(local.Payload);

		// Every payload carries this fixed encoding label, whatever its content.
		remotePayload.encoding = "UTF8Encoded";

		remoteMessage.payload = remotePayload;

		return remoteMessage;
	}

	/// <summary>
	/// Mirrors GenerateMsgObjsWireMessageFromLocal field for field, producing Gen.MessageMgr types
	/// for update. A change to one translation should be matched in the other, or create and update
	/// would send different wire data.
	/// </summary>
	protected global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Message GenerateMsgMgrObjsWireMessageFromLocal(SendableMessageImpl local) {

		DeliveryDirectivesImpl dd = local.DeliveryDirectives;

		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.DeliveryDirectives remoteDeliveryDirectives = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.DeliveryDirectives();

		remoteDeliveryDirectives.channelName = dd.Channel;

		// Same rule as the create translator: -1 is sent as null, and any other stage is cast to
		// short.
		if(dd.MessageStage == -1) {
			remoteDeliveryDirectives.messageStage = null;
		} else {
			remoteDeliveryDirectives.messageStage = (short) dd.MessageStage;
		}

		if(dd.Priority == PriorityEnum.DEFAULT) {
			remoteDeliveryDirectives.priority = null;
		} else {
			remoteDeliveryDirectives.priority = dd.Priority.ToString();
		}

		remoteDeliveryDirectives.startDate = TranslationUtilSpecific.TranslateSpcfCalendarToDateTime(dd.StartDate);
		remoteDeliveryDirectives.expireDate = TranslationUtilSpecific.TranslateSpcfCalendarToDateTime(dd.ExpireDate);

		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Message remoteMessage = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Message();

		remoteMessage.messageId = local.MessageId;
		remoteMessage.description = "";

		remoteMessage.deliveryDirectives = remoteDeliveryDirectives;

		// NOTE if this if statement is logically simplified, it may break suspend/unsuspend functionality.
		if(local.IsSuspended()) {
			remoteMessage.suspended = true;
		} else {
			remoteMessage.suspended = false;
		}

		// Payload
		global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Payload remotePayload = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.Payload();

		remotePayload.data = local.Payload.PayloadContent;

		// Properties
		List<global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.PayloadProperty> wireProperties = new List<global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.PayloadProperty>();

		// Properties keep PropertyKeysOrdered order here too, so create and update send properties
		// in the same sequence.
		ISpcfIterator<string> iterator = local.Payload.PropertyKeysOrdered.Iterator;
		while (iterator.HasNext()) {
			string key = iterator.Next();
			global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.PayloadProperty property = new global::Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr.PayloadProperty();
			property.name = key;
			property.value = local.Payload.Properties.GetItem(key);
			wireProperties.Add(property);
		}

		remotePayload.properties = wireProperties.ToArray();

		// Uses the same checksum routine as the create path, so an unchanged payload gets the same
		// checksum on update.
		remotePayload.checksum = TranslationUtilSpecific.CalculateChecksumForPayloadImpl(local.Payload);

		remotePayload.encoding = "UTF8Encoded";

		remoteMessage.payload = remotePayload;

		return remoteMessage;
	}
}
}
