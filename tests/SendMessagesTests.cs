/*
 * Covers delivery of a DeliveryJob through the client's job processor to the server, checked both
 * through the RecordingListener and through what the server and the persistence store hold
 * afterwards. The tests send two messages and compare their stored fields, and cancel a job before
 * it is sent. They pick up a job registered on a processor started with false, and hold a job
 * while the server is down until it starts. They also turn a transient fault and a duplicate id
 * into exceptions on the listener. Jobs that succeed or are cancelled leave the store empty, while
 * a transient failure keeps the job stored.
 */
using System;
using System.Text;
using System.Threading;
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Job;
using Xunit;
using Mgr = Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen.MessageMgr;

namespace Backend.Tests {
    /// <summary>DeliveryJob through JobProcessor, MessagingJobWorker and MessageBrokerImpl.</summary>
    public class SendMessagesTests {
        [Fact]
        public void SendsMessagesToTheServer() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                SendableMessageImpl first = MessagingClient.NewMessage("s1", "orders", "first");
                SendableMessageImpl second = MessagingClient.NewMessage("s2", "orders", "second");
                DeliveryDirectivesImpl directives = second.DeliveryDirectives;
                directives.Priority = PriorityEnum.HIGH;
                directives.MessageStage = 3;
                // ExpireDate is set to now and then moved one hour ahead in place, so the stored
                // expiry can be checked below.
                directives.ExpireDate = SpcfCalendar.Now;
                directives.ExpireDate.AddSeconds(3600);

                RecordingListener listener = client.Send(first, second);

                Assert.Null(listener.Exception);
                // Accepted need only be at least 1, while SentCount and Responses must match the
                // two messages sent.
                Assert.True(listener.Accepted >= 1);
                Assert.Equal(2, listener.SentCount);
                Assert.Equal(100, listener.Percent);
                Assert.Equal(2, listener.Responses.Size);
                Mgr.Message stored = client.ServerMessage("s2");
                Assert.Equal("second", Encoding.UTF8.GetString(stored.payload.data));
                // The server keeps the properties in the order kind then id, with id holding the
                // message id.
                Assert.Equal(new[] { "kind", "id" }, Array.ConvertAll(stored.payload.properties, p => p.name));
                Assert.Equal("s2", stored.payload.properties[1].value);
                Assert.Equal("orders", stored.deliveryDirectives.channelName);
                Assert.Equal("HIGH", stored.deliveryDirectives.priority);
                Assert.Equal((short)3, stored.deliveryDirectives.messageStage);
                // Only the hour is compared, after converting the server's expiry to UTC.
                Assert.Equal(directives.ExpireDate.Hour, stored.deliveryDirectives.expireDate.Value.ToUniversalTime().Hour);
                Assert.Equal("first", Encoding.UTF8.GetString(client.ServerMessage("s1").payload.data));
                // After a successful send, the job is removed from the persistence store.
                Assert.Equal(0, client.PerMan.AllDeliveryJobsForThisBroker.Size);
            }
        }

        [Fact]
        public void CancelledJobIsAcknowledgedAndNotSent() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                // The listener reports itself cancelled, so the job must end acknowledged without
                // reaching the server.
                RecordingListener listener = new RecordingListener { Cancelled = true };
                client.Processor.RegisterJobAndListener(
                    new DeliveryJob(null, MessagingClient.List(MessagingClient.NewMessage("c1", "orders", "x"))), listener);
                listener.AwaitEnd();

                Assert.True(listener.CancelAcknowledged);
                Assert.Null(client.ServerMessage("c1"));
                Assert.Equal(0, client.PerMan.AllDeliveryJobsForThisBroker.Size);
            }
        }

        [Fact]
        public void StoredJobIsFoundAndSentAfterRestart() {
            using (MessagingClient client = new MessagingClient()) {
                // This processor is used to register the job and look it up by message id. The
                // send is awaited only after the later StartProcessor call.
                JobProcessor before = client.StartProcessor(false);
                DeliveryJob job = new DeliveryJob(null, MessagingClient.List(MessagingClient.NewMessage("r1", "orders", "kept")));
                before.RegisterJobAndListener(job, new RecordingListener());
                // A lookup by message id returns the job holding that message, and null for an id
                // that is in no job.
                Assert.Equal(job.JobId, before.GetDeliveryJobForMessageId("r1").JobId);
                Assert.Null(before.GetDeliveryJobForMessageId("unknown"));

                client.StartProcessor();

                // Polls for two effects in order: first the message appears on the server, then
                // the job leaves the store.
                Waiting.Until(() => client.ServerMessage("r1") != null, "the stored job to be sent");
                Waiting.Until(() => client.PerMan.AllDeliveryJobsForThisBroker.Size == 0, "the sent job to leave the store");
            }
        }

        [Fact]
        public void JobWaitsWhileTheServerIsUnreachable() {
            // The client is built with false, and its server is started only further down.
            using (MessagingClient client = new MessagingClient(false)) {
                client.StartProcessor();
                RecordingListener listener = new RecordingListener();
                client.Processor.RegisterJobAndListener(
                    new DeliveryJob(null, MessagingClient.List(MessagingClient.NewMessage("u1", "orders", "later"))), listener);
                // During this pause the job must produce no responses and stay stored, so an
                // unreachable server leaves the job waiting instead of failing it.
                Thread.Sleep(1500);
                Assert.Null(listener.Responses);
                Assert.Equal(1, client.PerMan.AllDeliveryJobsForThisBroker.Size);

                // Starting the server on its port lets the waiting job finish with no exception.
                client.Server.Start(client.Server.Port);
                listener.AwaitEnd();

                Assert.Null(listener.Exception);
                Assert.NotNull(client.ServerMessage("u1"));
            }
        }

        [Fact]
        public void TransientServerFaultReachesTheListenerAndKeepsTheJobStored() {
            using (MessagingClient client = new MessagingClient())
            using (FaultServer busy = new FaultServer("<detail><ns1:TransientServerException xmlns:ns1=\"urn:x\">busy"
                + "</ns1:TransientServerException></detail>")) {
                client.Config.ServiceUrl = busy.Url;
                client.StartProcessor();

                RecordingListener listener = client.Send(MessagingClient.NewMessage("t1", "orders", "kept"));

                Assert.IsType<TransientMessagingException>(listener.Exception);
                Assert.Null(listener.Responses);
                // Unlike a success or a cancel, this failure leaves the job in the store.
                Assert.Equal(1, client.PerMan.AllDeliveryJobsForThisBroker.Size);
            }
        }

        [Fact]
        public void InvalidMessageReachesTheListenerAsInvalidParameter() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                client.Send(MessagingClient.NewMessage("d1", "orders", "original"));

                // Reuses the id d1, which is already on the server. The second message is refused
                // and the original payload stays.
                DeliveryJob job = new DeliveryJob(null, MessagingClient.List(MessagingClient.NewMessage("d1", "orders", "duplicate")));
                RecordingListener listener = new RecordingListener();
                client.Processor.RegisterJobAndListener(job, listener);
                listener.AwaitEnd();

                Assert.IsType<InvalidParameterException>(listener.Exception);
                Assert.Equal("original", Encoding.UTF8.GetString(client.ServerMessage("d1").payload.data));
                // Polls because the failed job's listener may be released only after AwaitEnd
                // returns.
                Waiting.Until(() => client.Processor.FindListener(job) != listener, "the failed job's listener to be released");
            }
        }
    }
}
