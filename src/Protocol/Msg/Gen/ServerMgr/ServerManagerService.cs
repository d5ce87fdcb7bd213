// SOAP client proxy for the OIP server's ServerManagerService: its interface and wire types.
using System;
using System.Xml.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.ServerMgr
{
    /// <summary>
    /// The operations of the ServerManagerService (document/literal, namespace urn:oip/servermanager).
    /// </summary>
    public interface IServerManagerServiceWse
    {
        /// <summary>The service endpoint.</summary>
        string Url { get; set; }

        /// <summary>The server's description of itself, as name/value pairs.</summary>
        NameValuePair[] getServerInfo(getServerInfo request);
    }

    /// <summary>Request: the server info (no parameters).</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "urn:oip/servermanager")]
    [XmlRoot(Namespace = "urn:oip/servermanager", IsNullable = false)]
    public class getServerInfo
    {
    }

    /// <summary>One named server info value.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:oip/servermanager")]
    public class NameValuePair
    {
        public string name;
        public string value;
    }
}
