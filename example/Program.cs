/*
 * Runs one send-and-receive round against a messaging server from the command line. It builds a
 * configuration from the two arguments, sets up a file store, and starts a JobProcessor over a
 * broker. It then hands the processor a DeliveryJob of two messages, and after that a
 * GetMessagesJob for the same channel. Each job is paired with its own Listener, and the main
 * thread blocks on that listener before going on, so the receive starts only after the send has
 * ended. Last, it prints the broker's server info and shuts the processor down.
 */
using System;
using System.Text;
using System.Threading;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Listener;
using Intuit.Spc.Oip.Messaging.Client.Protocol;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Job;

namespace Example {
    /// <summary>Sends two messages through the background job worker, receives them back and prints them
    /// and the server's info. Usage: Example.exe SERVICE_URL WORKDIR</summary>
    public class Program {
        private const string BROKER_ID = "example-broker";
        private const string CHANNEL = "example";

        public static int Main(string[] args) {
            // Exit code 2 marks wrong usage; 0 is returned only after both jobs ended and the
            // server info was printed.
            if (args.Length != 2) {
                Console.Error.WriteLine("usage: Example.exe SERVICE_URL WORKDIR");
                return 2;
            }
            InternalOIPConfiguration config = new InternalOIPConfiguration();
            config.ServiceUrl = args[0];
            config.PersistencePath = args[1];
            config.CustomerId = "example";

            PersistenceManager perMan = new PersistenceManager();
            // The store directory becomes WORKDIR/Messaging/example-broker; Initialize throws
            // OIPClientPersistenceException if it cannot be created.
            perMan.Initialize(config.PersistencePath, "Messaging", false, false, BROKER_ID);
            MessageBrokerImpl broker = new MessageBrokerImpl(config, BROKER_ID);
            JobProcessor processor = new JobProcessor(perMan);
            processor.Initialize(broker, 0);

            SpcfArrayList<ISendableMessage> messages = new SpcfArrayList<ISendableMessage>();
            for (int i = 1; i <= 2; i++) {
                PayloadImpl payload = new PayloadImpl();
                // Message 1 carries "Hello number 1" and property number=1, and the receive loop
                // prints both back.
                payload.PayloadBytes = Encoding.UTF8.GetBytes("Hello number " + i);
                payload.SetProperty("number", "" + i);
                DeliveryDirectivesImpl directives = new DeliveryDirectivesImpl();
                directives.Channel = CHANNEL;
                SendableMessageImpl message = new SendableMessageImpl();
                // A fresh GUID in "N" form (32 hex digits, no dashes) keeps each id unique across
                // runs.
                message.MessageId = "example-" + Guid.NewGuid().ToString("N");
                message.SetPayload(payload, null);
                message.DeliveryDirectives = directives;
                messages.Add(message);
            }
            Listener sent = new Listener();
            processor.RegisterJobAndListener(new DeliveryJob(null, messages), sent);
            // Blocks until a callback sets the listener's event; it throws TimeoutException after
            // two minutes, or rethrows the exception the job reported.
            sent.Await("send");
            // Reaching this line means the list-taking NotifyComplete fired, since Await rethrows
            // a reported exception, so Responses is set.
            Console.WriteLine("Sent " + sent.Responses.Size + " messages to channel " + CHANNEL + ".");

            SpcfArrayList<IChannelMessagesRequest> requests = new SpcfArrayList<IChannelMessagesRequest>();
            requests.Add(new ChannelMessagesRequestImpl(CHANNEL));
            Listener received = new Listener();
            // Limit 0 asks for all the channel's messages; with two-phase delivery off, the server
            // forgets what it hands out.
            processor.RegisterJobAndListener(new GetMessagesJob(null, requests, 0, false), received);
            received.Await("receive");
            Console.WriteLine("Received " + received.Response.MessageCount + " messages:");
            foreach (ReceivedMessageImpl message in received.Response.ReceivedMessages) {
                Console.WriteLine("  " + message.MessageId + " on " + message.DeliveryDescription.ChannelName + ": \""
                    + Encoding.UTF8.GetString(message.Payload.PayloadBytes) + "\" number="
                    + message.Payload.Properties.GetItem("number"));
            }

            Console.WriteLine("Server info:");
            // LoadServerInfo is called straight on the broker, not queued as a job.
            SpcfMap<string, string> info = broker.LoadServerInfo();
            foreach (string name in info.KeyList) {
                Console.WriteLine("  " + name + " = " + info.GetItem(name));
            }
            // This is reached only on the success path; a timeout or job exception leaves Main
            // before the processor is deinitialized.
            processor.Deinitialize(10000);
            return 0;
        }

        /// <summary>Waits for a job's end and keeps what it brought.</summary>
        private class Listener : ApiCallEmptyListener {
            /// <summary>
            /// Manual reset: once any of the three callbacks sets it, WaitOne returns at once for
            /// every later wait, so each Listener serves one job.
            /// </summary>
            private readonly ManualResetEvent mDone = new ManualResetEvent(false);
            /// <summary>
            /// Written by a callback and read by Await only after the event is set.
            /// </summary>
            private OipClientException mException;
            public SpcfList<IMessageResponse> Responses;
            public IGetMessagesResponse Response;

            public override void NotifyComplete(SpcfList<IMessageResponse> responses) {
                Responses = responses;
                mDone.Set();
            }

            public override void NotifyComplete(IGetMessagesResponse response) {
                Response = response;
                mDone.Set();
            }

            /// <summary>
            /// A failure also sets the event, so Await wakes and rethrows instead of waiting out
            /// the timeout.
            /// </summary>
            public override void NotifyException(OipClientException e) {
                mException = e;
                mDone.Set();
            }

            public void Await(string what) {
                // 120000 ms is two minutes; WaitOne returns false when that passes with no
                // callback.
                if (!mDone.WaitOne(120000)) {
                    throw new TimeoutException("The " + what + " job did not end (is the server up?)");
                }
                if (mException != null) {
                    // Throwing the stored object starts its stack trace over from here.
                    throw mException;
                }
            }
        }
    }
}
