// SOAP client proxy for the OIP server's MessagingService: its interface and wire types.
using System;
using System.Xml.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message
{
    /// <summary>
    /// The operations of the MessagingService (document/literal, namespace urn:oip/messaging).
    /// </summary>
    public interface IMessagingServiceWse
    {
        /// <summary>The service endpoint.</summary>
        string Url { get; set; }

        /// <summary>Stores new messages on the server.</summary>
        void sendMessages(Message[] messages);

        /// <summary>Gets a channel's deliverable messages, at most limit (0: all), minus the excluded ids.</summary>
        Message[] getMessages(string channelName, int limit, bool twoPhase, string[] excludeIds);

        /// <summary>Returns those of the given ids that the server still holds.</summary>
        string[] pruneMessageList(string[] messageIds);
    }

    /// <summary>A message on the wire.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:oip/messaging")]
    public class Message
    {
        public string messageId;
        public string description;
        public bool suspended;
        public DeliveryDirectives deliveryDirectives;
        public Payload payload;
    }

    /// <summary>How and when a message is delivered.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:oip/messaging")]
    public class DeliveryDirectives
    {
        public string channelName;
        [XmlElement(IsNullable = true)]
        public short? messageStage;
        public string priority;
        [XmlElement(IsNullable = true)]
        public DateTime? startDate;
        [XmlElement(IsNullable = true)]
        public DateTime? expireDate;
    }

    /// <summary>A message's content.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:oip/messaging")]
    public class Payload
    {
        [XmlElement(DataType = "base64Binary")]
        public byte[] data;
        [XmlElement("properties")]
        public PayloadProperty[] properties;
        public string checksum;
        public string encoding;
    }

    /// <summary>One named property of a payload.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:oip/messaging")]
    public class PayloadProperty
    {
        public string name;
        public string value;
    }
}
