/*
 * Records a download job's proxy settings: how the proxy is used, which proxies to use and which
 * hosts to bypass. All three are kept as the strings given to the constructor and exposed without
 * setters.
 */
using System;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer {
    /// <summary>Proxy settings of a download job: usage NO_PROXY, OVERRIDE or PRECONFIG.</summary>
    [Serializable]
    public class DownloadProxy {
        internal string mUsage;
        internal string mProxyList;
        internal string mBypassList;

        public DownloadProxy(string usage, string proxyList, string bypassList) {
            mUsage = usage;
            mProxyList = proxyList;
            mBypassList = bypassList;
        }

        public virtual string Usage {
            get { return mUsage; }
        }

        /// <summary>Proxies, e.g. "http=proxyhost:8080".</summary>
        public virtual string ProxyList {
            get { return mProxyList; }
        }

        public virtual string BypassList {
            get { return mBypassList; }
        }
    }
}
