// SOAP client proxy for the OIP server's ServerManagerService.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.ServerMgr;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen
{
    /// <summary>
    /// Calls the ServerManagerService over SOAP 1.1, document/literal.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [WebServiceBinding(Name = "ServerManagerServiceBinding", Namespace = "urn:oip/servermanager")]
    public class ServerManagerServiceWseWrapper : SoapHttpClientProtocol, IServerManagerServiceWse
    {
        /// <summary>
        /// Bare style: the empty getServerInfo element is the whole request body, and the
        /// getServerInfoResponse element is read as an array with one result element per
        /// NameValuePair.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlArray("getServerInfoResponse", Namespace = "urn:oip/servermanager")]
        [return: XmlArrayItem("result", IsNullable = false)]
        public NameValuePair[] getServerInfo(
            [XmlElement("getServerInfo", Namespace = "urn:oip/servermanager")] getServerInfo request)
        {
            // Slot 0 of Invoke's results is the deserialized array, cast directly with no
            // replacement of a null value.
            return (NameValuePair[]) Invoke("getServerInfo", new object[] { request })[0];
        }
    }
}
