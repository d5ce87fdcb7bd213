/*
 * Converts the generated message-manager wire types into the client's local message, directives
 * and payload objects. GenerateLocalMessageFromWire drives the conversion by calling the
 * directives and payload converters, and the payload converter checks the wire checksum before
 * returning.
 */
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;

using Msg = Intuit.Spc.Oip.Messaging.Client.Protocol.Msg;

using Intuit.Spc.Foundations.Portability.Util;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Specific {
	/// <summary>
	/// Translates wire-message objects 
	/// (MessageManagerService.Messaging.Client.Core.Message) into local message objects (Messaging.Client.Core.MessageImpl)
	/// </summary>
	internal class MessageManagerServiceUtilSpecific {
		static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(MessageManagerServiceUtilSpecific));

		/// <summary>
		/// A null wire message yields null rather than an empty message.
		/// </summary>
		public static SendableMessageImpl GenerateLocalMessageFromWire(Msg.Gen.MessageMgr.Message wire) {
			if (wire == null) {
				return null;
			}
			SendableMessageImpl localMessage = new SendableMessageImpl();
			localMessage.MessageId = wire.messageId;

			localMessage.Suspended = wire.suspended;
			// ChecksumInvalidException propagates out of this method when the payload's checksum
			// does not match, so no message is returned in that case.
			localMessage.SetPayload(GenerateLocalPayloadFromWire(wire.payload), null);
			localMessage.DeliveryDirectivesObject = GenerateLocalDirectivesFromWire(wire.deliveryDirectives);

			return localMessage;
		}

		public static DeliveryDirectivesImpl GenerateLocalDirectivesFromWire(Msg.Gen.MessageMgr.DeliveryDirectives wire) {
			if (wire == null) {
				return null;
			}

			logger.Debug("Translating wire-DeliveryDirectives to local-DeliveryDirectivesImpl");
			DeliveryDirectivesImpl directives = new DeliveryDirectivesImpl();
			directives.Channel = wire.channelName;
			// Both dates go through the UTC calendar conversion; a missing date stays null.
			directives.ExpireDate = TranslationUtilSpecific.TranslateDateTimeToSpcfCalendar(wire.expireDate);
			// Reading Value requires messageStage to be set; a null stage throws
			// InvalidOperationException.
			directives.MessageStage = wire.messageStage.Value;
			directives.Priority = EnumHelper.ValueOfPriority(wire.priority);
			directives.StartDate = TranslationUtilSpecific.TranslateDateTimeToSpcfCalendar(wire.startDate);

			return directives;
		}

		public static PayloadImpl GenerateLocalPayloadFromWire(Msg.Gen.MessageMgr.Payload wire) {
            PayloadImpl payloadImpl = new PayloadImpl();
            payloadImpl.PayloadBytes = wire.data;


            Msg.Gen.MessageMgr.PayloadProperty[] propArray = wire.properties;
            if (propArray != null) {
                logger.Debug("Payload from server contains " + propArray.Length + " properties.");
                for (int i = 0; i < propArray.Length; i++) {
                    Msg.Gen.MessageMgr.PayloadProperty wirePayloadProp = propArray[i];
                    // Properties are copied in array order; a null properties array just leaves
                    // the payload without any.
                    payloadImpl.SetProperty(wirePayloadProp.name, wirePayloadProp.value);
                }
            }

            // Runs after data and properties are copied, so the hash is computed from the finished
            // payload object.
            TranslationUtilSpecific.AssertPayloadChecksumValidates(payloadImpl, wire.checksum);



            return payloadImpl;
		}
	}
}
