// SOAP client proxy for the OIP server's MessageManagerService.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen
{
    /// <summary>
    /// Calls the MessageManagerService over SOAP 1.1, document/literal.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [WebServiceBinding(Name = "MessageManagerServiceBinding", Namespace = "urn:oip/messagemanager")]
    public class MessageManagerServiceWseWrapper : SoapHttpClientProtocol, IMessageManagerServiceWse
    {
        /// <summary>
        /// Wrapped style: the call goes out as an updateMessages element in urn:oip/messagemanager,
        /// and the empty string sends an empty SOAPAction header.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = "urn:oip/messagemanager", ResponseNamespace = "urn:oip/messagemanager",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void updateMessages([XmlElement("message")] MessageMgr.Message[] messages)
        {
            // Each array entry becomes its own message element directly inside the wrapper, with
            // no enclosing array element; the method has no result, so the array Invoke returns is
            // not read.
            Invoke("updateMessages", new object[] { messages });
        }

        /// <summary>
        /// Bare style, unlike updateMessages: the deleteMessage request object is itself the body
        /// element, its String_1 field becomes a child element, and the reply element maps straight
        /// onto deleteMessageResponse.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("deleteMessageResponse", Namespace = "urn:oip/messagemanager")]
        public deleteMessageResponse deleteMessage(
            [XmlElement("deleteMessage", Namespace = "urn:oip/messagemanager")] deleteMessage request)
        {
            // Invoke returns the response as an object array; with Bare style slot 0 holds the
            // whole response object, cast here to its type.
            return (deleteMessageResponse) Invoke("deleteMessage", new object[] { request })[0];
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("suspendMessageResponse", Namespace = "urn:oip/messagemanager")]
        public suspendMessageResponse suspendMessage(
            [XmlElement("suspendMessage", Namespace = "urn:oip/messagemanager")] suspendMessage request)
        {
            // The id goes in String_1 and the wanted suspended flag in boolean_1; the response
            // object has no fields to read.
            return (suspendMessageResponse) Invoke("suspendMessage", new object[] { request })[0];
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("isMessageSuspendedResponse", Namespace = "urn:oip/messagemanager")]
        public isMessageSuspendedResponse isMessageSuspended(
            [XmlElement("isMessageSuspended", Namespace = "urn:oip/messagemanager")] isMessageSuspended request)
        {
            // The flag comes back in the result field of the returned object; a SOAP fault makes
            // Invoke throw instead of returning false.
            return (isMessageSuspendedResponse) Invoke("isMessageSuspended", new object[] { request })[0];
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("getMessageStateResponse", Namespace = "urn:oip/messagemanager")]
        public getMessageStateResponse getMessageState(
            [XmlElement("getMessageState", Namespace = "urn:oip/messagemanager")] getMessageState request)
        {
            // result stays a plain string; turning it into a MessageStatusEnum value, for example
            // from "STATUS_PENDING", is left to the caller.
            return (getMessageStateResponse) Invoke("getMessageState", new object[] { request })[0];
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("transitionMessagesResponse", Namespace = "urn:oip/messagemanager")]
        public transitionMessagesResponse transitionMessages(
            [XmlElement("transitionMessages", Namespace = "urn:oip/messagemanager")] transitionMessages request)
        {
            // Every id in String_1 goes out as its own String_1 element and all move to the single
            // stage Short_1; for example, three ids and stage 2 send three String_1 elements and
            // one Short_1.
            return (transitionMessagesResponse) Invoke("transitionMessages", new object[] { request })[0];
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("getMessageResponse", Namespace = "urn:oip/messagemanager")]
        public getMessageResponse getMessage(
            [XmlElement("getMessage", Namespace = "urn:oip/messagemanager")] getMessage request)
        {
            // The response object is returned as is, so a caller must test its nillable result
            // field, not only the response, to tell a missing message.
            return (getMessageResponse) Invoke("getMessage", new object[] { request })[0];
        }
    }
}
