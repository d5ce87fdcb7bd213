/*
 * Turns a message in wire form into the client's local received-message objects.
 * GenerateReceivedMessageFromWire creates the result from the wire message id and hands the
 * payload and the delivery directives to the other two methods. The payload path copies the bytes
 * and every name/value property, then checks the checksum. The delivery path maps channel, dates
 * and priority and stamps the local receive time.
 */
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Specific {
    class PublicServiceUtilSpecific {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(PublicServiceUtilSpecific));

        public static ReceivedMessageImpl GenerateReceivedMessageFromWire(Message wireMessage) {
            ReceivedMessageImpl result = new ReceivedMessageImpl(wireMessage.messageId);
            result.Payload = GeneratePayloadFromWire(wireMessage.payload);
            result.DeliveryDescription = GenerateDeliveryDescriptionFromWire(wireMessage.deliveryDirectives);
            return result;
        }

        public static PayloadImpl GeneratePayloadFromWire(Payload wirePayload) {
            // A missing wire payload yields null, so the received message then carries a null
            // Payload instead of an empty one.
            if (wirePayload == null) {
                return null;
            }

            PayloadImpl result = new PayloadImpl();
            result.PayloadBytes = wirePayload.data;
            PayloadProperty[] properties = wirePayload.properties;
            if (properties != null) {
                logger.Debug("Payload from server contains " + properties.Length + " properties.");
                for (int i = 0; i < properties.Length; i++) {
                    PayloadProperty prop = properties[i];
                    result.SetProperty(prop.name, prop.value);
                }
            }
            // The checksum is checked only after the bytes and properties are copied, so the check
            // sees the fully built payload.
            TranslationUtilSpecific.AssertPayloadChecksumValidates(result, wirePayload.checksum);
            return result;
        }

        public static DeliveryDescriptionImpl GenerateDeliveryDescriptionFromWire(DeliveryDirectives wire) {
            logger.Debug("Translating wire-DeliveryDirectives to local-DeliveryDescriptionImpl");
            DeliveryDescriptionImpl result = new DeliveryDescriptionImpl();
            result.ChannelName = wire.channelName;
            // The client receive date is the local time of translation, not a value from the wire;
            // the customer receive date stays unset.
            result.ClientReceiveDate = SpcfCalendar.Now;
            result.CustomerReceiveDate = null;
            result.ExpireDate = TranslationUtilSpecific.TranslateDateTimeToSpcfCalendar(wire.expireDate);
            result.Priority = EnumHelper.ValueOfPriority(wire.priority);
            result.StartDate = TranslationUtilSpecific.TranslateDateTimeToSpcfCalendar(wire.startDate);
            return result;
        }
    }
}
