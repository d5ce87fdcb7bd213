// SOAP client proxy for the OIP server's MessageManagerService: its interface, requests, responses and wire types.
using System;
using System.Xml.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr
{
    /// <summary>
    /// The operations of the MessageManagerService (document/literal, namespace urn:oip/messagemanager).
    /// </summary>
    public interface IMessageManagerServiceWse
    {
        /// <summary>The service endpoint.</summary>
        string Url { get; set; }

        /// <summary>Replaces stored messages.</summary>
        void updateMessages(Message[] messages);

        /// <summary>Deletes a stored message.</summary>
        deleteMessageResponse deleteMessage(deleteMessage request);

        /// <summary>Suspends or resumes a stored message.</summary>
        suspendMessageResponse suspendMessage(suspendMessage request);

        /// <summary>Whether a stored message is suspended.</summary>
        isMessageSuspendedResponse isMessageSuspended(isMessageSuspended request);

        /// <summary>A message's state, as a MessageStatusEnum name.</summary>
        getMessageStateResponse getMessageState(getMessageState request);

        /// <summary>Sets the stage of stored messages.</summary>
        transitionMessagesResponse transitionMessages(transitionMessages request);

        /// <summary>A stored message, or none.</summary>
        getMessageResponse getMessage(getMessage request);
    }

    /// <summary>A message on the wire.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:oip/messagemanager")]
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
    [XmlType(Namespace = "urn:oip/messagemanager")]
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
    [XmlType(Namespace = "urn:oip/messagemanager")]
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
    [XmlType(Namespace = "urn:oip/messagemanager")]
    public class PayloadProperty
    {
        public string name;
        public string value;
    }

    /// <summary>Request: delete message String_1.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class deleteMessage
    {
        public string String_1;
    }

    /// <summary>Response to deleteMessage.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class deleteMessageResponse
    {
    }

    /// <summary>Request: set message String_1 suspended to boolean_1.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class suspendMessage
    {
        public string String_1;
        public bool boolean_1;
    }

    /// <summary>Response to suspendMessage.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class suspendMessageResponse
    {
    }

    /// <summary>Request: is message String_1 suspended.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class isMessageSuspended
    {
        public string String_1;
    }

    /// <summary>Response to isMessageSuspended.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class isMessageSuspendedResponse
    {
        public bool result;
    }

    /// <summary>Request: the state of message String_1.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class getMessageState
    {
        public string String_1;
    }

    /// <summary>Response to getMessageState: a MessageStatusEnum name.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class getMessageStateResponse
    {
        public string result;
    }

    /// <summary>Request: move messages String_1 to stage Short_1.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class transitionMessages
    {
        [XmlElement("String_1")]
        public string[] String_1;
        public short Short_1;
    }

    /// <summary>Response to transitionMessages.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class transitionMessagesResponse
    {
    }

    /// <summary>Request: message String_1.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class getMessage
    {
        public string String_1;
    }

    /// <summary>Response to getMessage: the message, or null.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/messagemanager")]
    [XmlRoot(Namespace = "urn:oip/messagemanager", IsNullable = false)]
    public class getMessageResponse
    {
        [XmlElement(IsNullable = true)]
        public Message result;
    }
}
