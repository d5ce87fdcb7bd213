// Stand-in for the OIP messaging server (not available): answers its SOAP operations from an in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace OipServer
{
    /// <summary>
    /// A loopback HTTP server answering every operation of the MessagingService, MessageManagerService and
    /// ServerManagerService at one URL (any path). SOAP 1.1 document/literal, read by local names; each response
    /// uses the namespace of its request. Messages are kept as the XML they were sent as, so they echo back exactly.
    /// </summary>
    public class OipServerHost : IDisposable
    {
        static readonly XNamespace SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        const string FaultNs = "urn:oip/exceptions";

        readonly object mLock = new object();
        readonly List<XElement> mMessages = new List<XElement>();   // arrival order, names without namespace
        readonly HashSet<string> mDelivered = new HashSet<string>();
        HttpListener mListener;
        Thread mThread;

        /// <summary>The port listened on (after Start).</summary>
        public int Port { get; private set; }

        /// <summary>The service URL, http://127.0.0.1:PORT/ (after Start).</summary>
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Starts listening on 127.0.0.1:port; port 0 picks a free port.</summary>
        public void Start(int port)
        {
            Port = port == 0 ? FindFreePort() : port;
            mListener = new HttpListener();
            mListener.Prefixes.Add(Url);
            mListener.Start();
            mThread = new Thread(Serve) { IsBackground = true, Name = "OipServer" };
            mThread.Start();
        }

        /// <summary>Stops listening.</summary>
        public void Stop()
        {
            if (mListener == null)
            {
                return;
            }
            mListener.Close();
            mThread.Join(5000);
            mListener = null;
        }

        /// <summary>Stops listening.</summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>A loopback port nothing listens on right now.</summary>
        public static int FindFreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Serve()
        {
            HttpListener listener = mListener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;   // closed
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // the client went away; serve the next one
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            XElement body;
            int status = 200;
            try
            {
                XElement request = XDocument.Load(context.Request.InputStream).Root
                    .Elements().First(e => e.Name.LocalName == "Body").Elements().First();
                XNamespace ns = request.Name.Namespace;
                XElement response = new XElement(ns + (request.Name.LocalName + "Response"));
                lock (mLock)
                {
                    Perform(request, response);
                }
                body = response;
            }
            catch (OipFault f)
            {
                body = Fault(f.Name, f.Message);
                status = 500;
            }
            catch (Exception e)
            {
                body = Fault(e.GetType().Name, e.Message);
                status = 500;
            }
            XElement envelope = new XElement(SoapNs + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", SoapNs),
                new XAttribute(XNamespace.Xmlns + "xsi", XsiNs),
                new XElement(SoapNs + "Body", body));
            byte[] bytes = new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static XElement Fault(string exceptionName, string text)
        {
            XNamespace fns = FaultNs;
            return new XElement(SoapNs + "Fault",
                new XElement("faultcode", "soap:Server"),
                new XElement("faultstring", text),
                new XElement("detail",
                    new XElement(fns + exceptionName, new XAttribute(XNamespace.Xmlns + "ns1", FaultNs), text)));
        }

        /// <summary>Does the work of one operation, filling its response element.</summary>
        void Perform(XElement request, XElement response)
        {
            XNamespace ns = response.Name.Namespace;
            string id = Value(request, "String_1");
            switch (request.Name.LocalName)
            {
                case "sendMessages":
                    {
                        List<XElement> incoming = Children(request, "message").Select(Strip).ToList();
                        HashSet<string> seen = new HashSet<string>();
                        foreach (XElement m in incoming)
                        {
                            string mid = Value(m, "messageId");
                            string channel = Value(m.Element("deliveryDirectives"), "channelName");
                            if (string.IsNullOrEmpty(mid) || string.IsNullOrEmpty(channel))
                            {
                                throw new OipFault("InvalidMessagesException", "A message needs an id and a channel.");
                            }
                            if (Find(mid) != null || !seen.Add(mid))
                            {
                                throw new OipFault("InvalidMessagesException", "Duplicate message id " + mid + ".");
                            }
                        }
                        foreach (XElement m in incoming)
                        {
                            if (Value(m.Element("deliveryDirectives"), "messageStage") == null)
                            {
                                SetValue(m.Element("deliveryDirectives"), "messageStage", "0");
                            }
                            mDelivered.Remove(Value(m, "messageId"));
                            mMessages.Add(m);
                        }
                        break;
                    }
                case "getMessages":
                    {
                        string channel = Value(request, "channelName");
                        int limit = XmlConvert.ToInt32(Value(request, "limit"));
                        bool twoPhase = XmlConvert.ToBoolean(Value(request, "twoPhase"));
                        HashSet<string> excluded = new HashSet<string>(Children(request, "excludeId").Select(e => e.Value));
                        DateTime now = DateTime.UtcNow;
                        IEnumerable<XElement> found = mMessages.Where(m =>
                        {
                            XElement dd = m.Element("deliveryDirectives");
                            string start = Value(dd, "startDate");
                            string expire = Value(dd, "expireDate");
                            return Value(dd, "channelName") == channel
                                && !XmlConvert.ToBoolean(Value(m, "suspended") ?? "false")
                                && !excluded.Contains(Value(m, "messageId"))
                                && (start == null || Utc(start) <= now)
                                && (expire == null || Utc(expire) > now);
                        });
                        List<XElement> result = (limit > 0 ? found.Take(limit) : found).ToList();
                        if (!twoPhase)
                        {
                            foreach (XElement m in result)
                            {
                                mMessages.Remove(m);
                                mDelivered.Add(Value(m, "messageId"));
                            }
                        }
                        response.Add(result.Select(m => InNamespace(m, ns, "message")));
                        break;
                    }
                case "pruneMessageList":
                    response.Add(Children(request, "messageId").Where(e => Find(e.Value) != null)
                        .Select(e => new XElement(ns + "messageId", e.Value)));
                    break;
                case "updateMessages":
                    {
                        List<XElement> incoming = Children(request, "message").Select(Strip).ToList();
                        foreach (XElement m in incoming)
                        {
                            if (Find(Value(m, "messageId")) == null)
                            {
                                throw new OipFault("InvalidMessagesException", "No message " + Value(m, "messageId") + " to update.");
                            }
                        }
                        foreach (XElement m in incoming)
                        {
                            if (Value(m.Element("deliveryDirectives"), "messageStage") == null)
                            {
                                SetValue(m.Element("deliveryDirectives"), "messageStage", "0");
                            }
                            mMessages[mMessages.IndexOf(Find(Value(m, "messageId")))] = m;
                        }
                        break;
                    }
                case "deleteMessage":
                    mMessages.Remove(Existing(id));
                    break;
                case "suspendMessage":
                    SetValue(Existing(id), "suspended", Value(request, "boolean_1"));
                    break;
                case "isMessageSuspended":
                    response.Add(new XElement(ns + "result", Value(Existing(id), "suspended") ?? "false"));
                    break;
                case "getMessageState":
                    {
                        XElement m = Find(id);
                        string state = m != null
                            ? (XmlConvert.ToBoolean(Value(m, "suspended") ?? "false") ? "STATUS_SUSPENDED" : "STATUS_PENDING")
                            : (mDelivered.Contains(id) ? "STATUS_COMPLETE" : "STATUS_DO_NOT_EXIST");
                        response.Add(new XElement(ns + "result", state));
                        break;
                    }
                case "transitionMessages":
                    {
                        List<string> ids = Children(request, "String_1").Select(e => e.Value).ToList();
                        string stage = Value(request, "Short_1");
                        string repeated = ids.GroupBy(i => i).Where(g => g.Count() > 1).Select(g => g.Key).FirstOrDefault();
                        if (repeated != null)
                        {
                            throw new OipFault("DuplicateIDException", "Message id " + repeated + " given more than once.");
                        }
                        List<XElement> targets = ids.Select(Existing).ToList();
                        foreach (XElement m in targets)
                        {
                            SetValue(m.Element("deliveryDirectives"), "messageStage", stage);
                        }
                        break;
                    }
                case "getMessage":
                    {
                        XElement m = Find(id);
                        response.Add(m != null
                            ? InNamespace(m, ns, "result")
                            : new XElement(ns + "result", new XAttribute(XsiNs + "nil", "true")));
                        break;
                    }
                case "getServerInfo":
                    {
                        int channels = mMessages.Select(m => Value(m.Element("deliveryDirectives"), "channelName")).Distinct().Count();
                        string[][] pairs =
                        {
                            new[] { "server.name", "OIP server stand-in" },
                            new[] { "server.time", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) },
                            new[] { "message.count", mMessages.Count.ToString() },
                            new[] { "channel.count", channels.ToString() },
                            new[] { "delivered.count", mDelivered.Count.ToString() },
                        };
                        response.Add(pairs.Select(p => new XElement(ns + "result",
                            new XElement(ns + "name", p[0]), new XElement(ns + "value", p[1]))));
                        break;
                    }
                default:
                    throw new OipFault("UnknownOperationException", "No operation " + request.Name.LocalName + ".");
            }
        }

        XElement Find(string id)
        {
            return mMessages.FirstOrDefault(m => Value(m, "messageId") == id);
        }

        XElement Existing(string id)
        {
            XElement m = Find(id);
            if (m == null)
            {
                throw new OipFault("MessageDoesNotExistException", "Message " + id + " does not exist.");
            }
            return m;
        }

        static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        /// <summary>The text of the named child, or null when it is absent or nil.</summary>
        static string Value(XElement parent, string localName)
        {
            XElement e = parent == null ? null : Children(parent, localName).FirstOrDefault();
            if (e == null || (string) e.Attribute(XsiNs + "nil") == "true")
            {
                return null;
            }
            return e.Value;
        }

        /// <summary>Sets the named child's text, adding the child when absent and clearing a nil.</summary>
        static void SetValue(XElement parent, string localName, string value)
        {
            XElement e = Children(parent, localName).FirstOrDefault();
            if (e == null)
            {
                e = new XElement(localName);
                parent.Add(e);
            }
            e.RemoveAttributes();
            e.Value = value;
        }

        static DateTime Utc(string xmlDate)
        {
            return XmlConvert.ToDateTime(xmlDate, XmlDateTimeSerializationMode.Utc);
        }

        /// <summary>A copy with namespace-free element names and no namespace declarations.</summary>
        static XElement Strip(XElement e)
        {
            return new XElement(e.Name.LocalName,
                e.Attributes().Where(a => !a.IsNamespaceDeclaration),
                e.Nodes().Select(n => n is XElement ? Strip((XElement) n) : (object) n));
        }

        /// <summary>A copy with every element in ns, the outermost renamed.</summary>
        static XElement InNamespace(XElement e, XNamespace ns, string name)
        {
            return new XElement(ns + name, e.Attributes(),
                e.Nodes().Select(n => n is XElement ? InNamespace((XElement) n, ns, ((XElement) n).Name.LocalName) : (object) n));
        }

        /// <summary>A server-side exception, sent to the client as a SOAP fault named after it.</summary>
        class OipFault : Exception
        {
            public string Name { get; private set; }

            public OipFault(string name, string message) : base(message)
            {
                Name = name;
            }
        }
    }
}
