/*
 * Assembles a messaging client for tests: configuration, broker, persistence store and job
 * processor, connected to its own OipServerHost on loopback. Each instance uses a fresh temporary
 * store folder. StartProcessor must run before Send or Receive, which register a job and block on
 * a RecordingListener until its last notification. ServerMessage reads the server's copy directly,
 * bypassing the processor. Waiting polls a condition with a deadline, and FaultServer answers
 * every call with a SOAP fault so tests can exercise error paths.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using Intuit.Spc.Oip.Messaging.Client.Protocol;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Job;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Job;
using OipServer;
using Xunit;
using Mgr = Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr;

namespace Backend.Tests {
    /// <summary>The client as a program joins it: configuration, store, broker and job processor, against a
    /// server stand-in of its own on a free loopback port.</summary>
    public class MessagingClient : IDisposable {
        /// <summary>
        /// The same id goes to the broker and to the store's Initialize, keeping the two matched.
        /// </summary>
        public const string BROKER_ID = "test-broker";
        public readonly OipServerHost Server = new OipServerHost();
        public readonly InternalOIPConfiguration Config = new InternalOIPConfiguration();
        public PersistenceManager PerMan;
        public MessageBrokerImpl Broker;
        public JobProcessor Processor;

        /// <summary>
        /// These worker timings are static, so they are set once per process before any client
        /// exists and are shared by every test; the sleeps are in milliseconds.
        /// </summary>
        static MessagingClient() {
            MessagingJobWorker.Utc_setTimingForUnitTests();
            MessagingJobWorker.sThreadSleepTimeMillis = 200;
            MessagingJobWorker.sThreadSleepTimeMillisNoNetwork = 500;
        }

        public MessagingClient(bool startServer = true) {
            // With startServer false the host is started on a port from FindFreePort and stopped
            // at once, so Server.Url still names a loopback address but nothing answers there.
            Server.Start(startServer ? 0 : OipServerHost.FindFreePort());
            if (!startServer) {
                Server.Stop();
            }
            Config.ServiceUrl = Server.Url;
            // The "N" format gives a GUID of 32 hex digits with no hyphens, so each client gets
            // its own store folder.
            Config.PersistencePath = Path.Combine(Path.GetTempPath(), "oip-test-" + Guid.NewGuid().ToString("N"));
            Config.CustomerId = "customer";
            // Only the broker is built here; PerMan and Processor stay null until StartProcessor
            // runs.
            Broker = new MessageBrokerImpl(Config, BROKER_ID);
        }

        /// <summary>A new store and job processor on the configured folder, its worker started or not.</summary>
        public JobProcessor StartProcessor(bool createThread = true) {
            // Each call builds a new store and processor on the same folder, so a later call finds
            // what an earlier one persisted there.
            PerMan = new PersistenceManager();
            PerMan.Initialize(Config.PersistencePath, "Messaging", false, false, BROKER_ID);
            Processor = new JobProcessor(PerMan);
            // With createThread false the processor is set up without starting a worker.
            Processor.Initialize(Broker, 0, createThread);
            return Processor;
        }

        public static SendableMessageImpl NewMessage(string id, string channel, string text) {
            PayloadImpl payload = new PayloadImpl();
            payload.PayloadBytes = Encoding.UTF8.GetBytes(text);
            // Besides the UTF-8 text, the payload carries two properties: "kind" and the message
            // id.
            payload.SetProperty("kind", "greeting");
            payload.SetProperty("id", id);
            DeliveryDirectivesImpl directives = new DeliveryDirectivesImpl();
            directives.Channel = channel;
            SendableMessageImpl message = new SendableMessageImpl();
            message.MessageId = id;
            message.SetPayload(payload, null);
            message.DeliveryDirectives = directives;
            return message;
        }

        public static SpcfArrayList<ISendableMessage> List(params ISendableMessage[] messages) {
            SpcfArrayList<ISendableMessage> list = new SpcfArrayList<ISendableMessage>();
            foreach (ISendableMessage message in messages) {
                list.Add(message);
            }
            return list;
        }

        /// <summary>Sends through the job processor and waits for the end.</summary>
        public RecordingListener Send(params ISendableMessage[] messages) {
            RecordingListener listener = new RecordingListener();
            // The job is registered and runs on the processor, while this thread blocks on the
            // listener for up to 30 seconds before the test fails.
            Processor.RegisterJobAndListener(new DeliveryJob(null, List(messages)), listener);
            listener.AwaitEnd();
            return listener;
        }

        /// <summary>Receives one channel through the job processor and waits for the end.</summary>
        public RecordingListener Receive(string channel, int limit, bool twoPhase, RecordingListener listener = null) {
            // A caller may pass a listener that is already set up, for example one that cancels on
            // progress, and inspect it after the job ends.
            listener = listener ?? new RecordingListener();
            SpcfArrayList<IChannelMessagesRequest> requests = new SpcfArrayList<IChannelMessagesRequest>();
            requests.Add(new ChannelMessagesRequestImpl(channel));
            Processor.RegisterJobAndListener(new GetMessagesJob(null, requests, limit, twoPhase), listener);
            listener.AwaitEnd();
            return listener;
        }

        /// <summary>The message as the server holds it, read over the wire; null when it holds none.</summary>
        public Mgr.Message ServerMessage(string id) {
            Mgr.IMessageManagerServiceWse service = new Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageManagerServiceWseWrapper();
            service.Url = Server.Url;
            // The id goes in String_1 of the request, and the message comes back in result.
            return service.getMessage(new Mgr.getMessage { String_1 = id }).result;
        }

        public void Dispose() {
            // The processor is shut down before the server stops, so pending work does not hit a
            // closed port mid-test. The folder is deleted last.
            if (Processor != null) {
                Processor.Deinitialize(5000);
            }
            Server.Stop();
            try {
                // IOException also covers DirectoryNotFoundException, so a client that never
                // created its store still disposes without failing.
                Directory.Delete(Config.PersistencePath, true);
            } catch (IOException) {
            }
        }
    }

    /// <summary>Records what a job tells its listener; cancels where asked to.</summary>
    public class RecordingListener : ApiCallEmptyListener {
        /// <summary>
        /// mEnded is set by the terminal notifications; mAllDone is set only when progress reaches
        /// 100.
        /// </summary>
        private readonly ManualResetEvent mEnded = new ManualResetEvent(false);
        private readonly ManualResetEvent mAllDone = new ManualResetEvent(false);
        public bool Cancelled;
        public bool CancelOnPercentComplete;
        public int Accepted;
        /// <summary>
        /// -1 means NotifyMessagesSent was never called.
        /// </summary>
        public int SentCount = -1;
        public int Percent;
        public bool CancelAcknowledged;
        public OipClientException Exception;
        public SpcfList<IMessageResponse> Responses;
        public IGetMessagesResponse Response;

        public override void NotifyApiCallAccepted() { Accepted++; }
        public override void NotifyMessagesSent(object source, int messageCount) { SentCount = messageCount; }
        /// <summary>
        /// The job asks this between steps, so setting Cancelled makes it stop at the next check.
        /// </summary>
        public override bool CanContinue() { return !Cancelled; }
        public override void NotifyComplete(SpcfList<IMessageResponse> responses) { Responses = responses; mEnded.Set(); }
        public override void NotifyComplete(IGetMessagesResponse response) { Response = response; mEnded.Set(); }
        public override void NotifyException(OipClientException e) { Exception = e; mEnded.Set(); }
        public override void NotifyCancelAcknowledged() { CancelAcknowledged = true; mEnded.Set(); }

        public override void NotifyPercentComplete(int percent) {
            Percent = percent;
            // With CancelOnPercentComplete, the first progress notification sets Cancelled, and it
            // stays set through later ones.
            Cancelled = Cancelled || CancelOnPercentComplete;
            if (percent == 100) {
                mAllDone.Set();
            }
        }

        /// <summary>Waits for the job's last notification: complete, exception or cancel.</summary>
        public void AwaitEnd() {
            Assert.True(mEnded.WaitOne(30000), "the job did not end");
        }

        /// <summary>Waits for a job that ends with NotifyPercentComplete(100) alone.</summary>
        public void AwaitAllDone() {
            Assert.True(mAllDone.WaitOne(30000), "the job did not finish");
        }
    }

    /// <summary>Polls a condition with a deadline.</summary>
    public static class Waiting {
        public static void Until(Func<bool> done, string what) {
            // The deadline is checked only after a failed poll, so a condition that already holds
            // returns at once; otherwise it is polled every 20 ms for up to 30 seconds.
            DateTime deadline = DateTime.UtcNow.AddSeconds(30);
            while (!done()) {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>Answers every call on a free loopback port with a SOAP server fault that carries the given
    /// detail element, or none.</summary>
    public sealed class FaultServer : IDisposable {
        /// <summary>
        /// The port is taken when the field initialiser runs, before the constructor body adds the
        /// prefix.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + OipServerHost.FindFreePort() + "/";
        private readonly HttpListener mListener = new HttpListener();

        public FaultServer(string detail) {
            // The detail text goes into the Fault element verbatim, so an empty string gives a
            // fault with no detail.
            byte[] fault = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                + "<soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>busy</faultstring>" + detail
                + "</soap:Fault></soap:Body></soap:Envelope>");
            mListener.Prefixes.Add(Url);
            mListener.Start();
            new Thread(() => Answer(fault)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// One thread answers requests one after another, ignoring their content, with status 500
        /// and the same fault. The loop ends when Dispose closes the listener and GetContext
        /// throws.
        /// </summary>
        private void Answer(byte[] fault) {
            try {
                while (true) {
                    HttpListenerResponse response = mListener.GetContext().Response;
                    response.StatusCode = 500;
                    response.ContentType = "text/xml; charset=utf-8";
                    response.OutputStream.Write(fault, 0, fault.Length);
                    response.Close();
                }
            } catch (Exception) {
                // closed
            }
        }

        public void Dispose() {
            mListener.Close();
        }
    }
}
