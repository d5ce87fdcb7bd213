// SOAP client proxy for the OIP server's MessagingService.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.Message;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen
{
    /// <summary>
    /// Calls the MessagingService over SOAP 1.1, document/literal. Array results are never null: an empty
    /// answer (no elements on the wire) comes back as an empty array.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [WebServiceBinding(Name = "MessagingServiceBinding", Namespace = "urn:oip/messaging")]
    public class MessagingServiceWseWrapper : SoapHttpClientProtocol, IMessagingServiceWse
    {
        /// <summary>
        /// Wrapped style in urn:oip/messaging: the messages travel inside a sendMessages element,
        /// each one as a repeated message element.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = "urn:oip/messaging", ResponseNamespace = "urn:oip/messaging",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void sendMessages([XmlElement("message")] Message.Message[] messages)
        {
            Invoke("sendMessages", new object[] { messages });
        }

        /// <summary>
        /// channelName, limit and twoPhase become child elements of getMessages and each excluded
        /// id a repeated excludeId element; the reply's message elements are gathered into one
        /// array.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = "urn:oip/messaging", ResponseNamespace = "urn:oip/messaging",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("message")]
        public Message.Message[] getMessages(string channelName, int limit, bool twoPhase,
            [XmlElement("excludeId")] string[] excludeIds)
        {
            // The message array is the only response member, so it sits in slot 0.
            object[] results = Invoke("getMessages", new object[] { channelName, limit, twoPhase, excludeIds });
            // Casting a null slot still gives null, so the ?? replacement applies after the cast.
            return (Message.Message[]) results[0] ?? new Message.Message[0];
        }

        /// <summary>
        /// Each id to check goes out as a repeated messageId element, and the ids still held return
        /// the same way.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = "urn:oip/messaging", ResponseNamespace = "urn:oip/messaging",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("messageId")]
        public string[] pruneMessageList([XmlElement("messageId")] string[] messageIds)
        {
            // For example, sending ids a, b and c when the server holds only b yields an array
            // containing just b.
            object[] results = Invoke("pruneMessageList", new object[] { messageIds });
            return (string[]) results[0] ?? new string[0];
        }
    }
}
