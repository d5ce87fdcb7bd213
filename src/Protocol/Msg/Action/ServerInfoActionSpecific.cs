using System;
using System.Web.Services.Protocols;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.ServerMgr;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Core.Util;


namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action
{
    /// <summary>
    /// Performs the server info action -- this is the glue layer that connects an API class (via its owning Context
    /// object) to the underlying protocol/wire code.
    /// </summary>
    internal class ServerInfoActionSpecific : ServerInfoAction
	{
		/// <summary>
		/// Used only for per-pair trace output while translating the reply.
		/// </summary>
		private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(ServerInfoActionSpecific));


        /// <summary>
        /// The core logic of the action.
        /// </summary>
		protected override void InternalPerform()
		{
			IServerManagerServiceWse srv = new Gen.ServerManagerServiceWseWrapper();
			srv.Url = mServiceUrl;
			((WebClientProtocol) srv).Timeout = mTimeoutMillis;

			getServerInfo req = new getServerInfo();
			NameValuePair[] res = null;

			try
			{
				// Stub mode skips the server and returns the single pair isStubbedServerInfo =
				// "true", so callers can tell stubbed info from real info.
				if (mInStubMode)
				{
					res = GenerateTestServerInfoArray();
				}
				else
				{
					res = srv.getServerInfo(req);
				}
			}
			catch (System.Net.WebException ure)
			{
				// If the translator returns without throwing, res is still null. The map below
				// then holds only server.url.
				ExceptionTranslatorSpecific.TranslateWebException(ure);
			}
			// Translate result to a SpcfMap now.
			mResponseMap = TranslateToLocalMap(res);
			// the server URL is not "known" by the server, so add it in here for good measure
			mResponseMap.Add("server.url", mServiceUrl);
		}



		/// <summary>
		/// Test helper method - builds a map of values
		/// for testing serverInfo.
		/// </summary>
		/// <returns>A map of dummy key/value pairs.</returns>
		internal SpcfMap<object, object> GenerateTestServerInfoMap()
		{
			SpcfMap<object, object> map = SpcfFactory.Instance.CreateHashMap<object, object>();
			map.Add("isStubbedServerInfo", "true");
			return map;
		}



        /// <summary>
        /// Converts array of NameValuePair SOAP structures to an SpcfMap.
        /// </summary>
        /// <param name="nvpa">The array of pairs to convert.</param>
        /// <returns>A new SpcfMap</returns>
        private SpcfMap<string,string> TranslateToLocalMap(NameValuePair[] nvpa)
		{
			SpcfMap<string,string> m = SpcfFactory.Instance.CreateHashMap<string,string>();

			// A null array yields an empty map, not null, so the server.url entry can always be
			// added afterwards.
			if (nvpa != null)
			{
				logger.Trace("ServerInfo (" + nvpa.Length + " pairs):");
				for (int i=0;i<nvpa.Length;i++)
				{
					NameValuePair nvp = nvpa[i];
					m.Add(nvp.name, nvp.value);
					logger.Trace("  [" + i + "] " + nvp.name + " = " + nvp.value);
				}
			}

			return m;
		}


		/// <summary>
		/// Test helper method - builds an array of values
		/// for testing serverInfo.
		/// </summary>
		/// <returns>An array of dummy key/value pairs.</returns>
		internal NameValuePair[] GenerateTestServerInfoArray()
		{
			// This must stay in step with the stub check callers make on isStubbedServerInfo =
			// "true".
			NameValuePair[] nvpa = new NameValuePair[1];

			NameValuePair nvp = new NameValuePair();
			nvp.name = "isStubbedServerInfo";
			nvp.value = "true";
			nvpa[0] = nvp;

			return nvpa;
		}

    }
}
