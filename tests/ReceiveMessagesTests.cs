/*
 * Exercises receiving through the MessagingClient harness. Each test starts the job processor,
 * puts messages on the client's server and calls Receive with a channel, a limit and a boolean
 * flag. It then inspects the RecordingListener that Receive returns. The tests cover filtering by
 * channel, the fields carried into a received message, refusal of a payload whose checksum does
 * not match, a cancelled receive leaving no history, and how the limit splits messages across
 * receives.
 */
using System.Text;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using Intuit.Spc.Oip.Messaging.Client.Protocol;
using Xunit;
using Gen = Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Gen;

namespace Backend.Tests {
    /// <summary>GetMessagesJob, MessageHistory and rollback.</summary>
    public class ReceiveMessagesTests {
        [Fact]
        public void ReceivesTheMessagesSent() {
            // Each test owns one client and disposes it when its using block ends.
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                SendableMessageImpl sent = MessagingClient.NewMessage("g1", "news", "hello");
                sent.DeliveryDirectives.Priority = PriorityEnum.LOW;
                // Sends a second message on another channel, so the receive on "news" must leave
                // g2 out. The count of 1 below proves the filter.
                client.Send(sent, MessagingClient.NewMessage("g2", "other", "elsewhere"));

                // A limit of 0 does not stop a message from coming back: the one message on "news"
                // is returned.
                RecordingListener listener = client.Receive("news", 0, false);

                Assert.Null(listener.Exception);
                Assert.Equal(1, listener.Response.MessageCount);
                ReceivedMessageImpl received = listener.Response.ReceivedMessages.GetItem(0);
                Assert.Equal("g1", received.MessageId);
                Assert.Equal("news", received.DeliveryDescription.ChannelName);
                // The priority set before sending must come back unchanged in the delivery
                // description.
                Assert.Equal(PriorityEnum.LOW, received.DeliveryDescription.Priority);
                Assert.Equal("hello", Encoding.UTF8.GetString(received.Payload.PayloadBytes));
                // This test never sets the "kind" property or its value, so NewMessage supplies
                // them. The next check also fixes the key order as kind before id.
                Assert.Equal("greeting", received.Payload.Properties.GetItem("kind"));
                Assert.Equal(new[] { "kind", "id" }, new[] {
                    received.Payload.PropertyKeysOrdered.GetItem(0), received.Payload.PropertyKeysOrdered.GetItem(1) });
            }
        }

        [Fact]
        public void WrongChecksumIsRefused() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                // Sends through the service proxy directly instead of client.Send, so the server
                // stores a checksum that does not belong to its data.
                Gen.Message.IMessagingServiceWse service = new Gen.MessagingServiceWseWrapper();
                service.Url = client.Server.Url;
                service.sendMessages(new[] { new Gen.Message.Message {
                    messageId = "bad", description = "",
                    deliveryDirectives = new Gen.Message.DeliveryDirectives { channelName = "news" },
                    payload = new Gen.Message.Payload { data = Encoding.UTF8.GetBytes("tampered"), checksum = "00FF", encoding = "UTF8Encoded" }
                } });

                // The refusal arrives as the listener's Exception, not as an exception thrown from
                // Receive.
                RecordingListener listener = client.Receive("news", 0, true);

                Assert.IsType<ChecksumInvalidException>(listener.Exception);
            }
        }

        [Fact]
        public void TwoPhaseDoesNotRepeatAndARollbackBringsItBack() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                client.Send(MessagingClient.NewMessage("t1", "news", "once"));

                // This listener cancels on a progress report. The cancel must be acknowledged, no
                // response may be delivered, and the broker's history for "news" must stay empty.
                RecordingListener cancelled = client.Receive("news", 0, true, new RecordingListener { CancelOnPercentComplete = true });
                Assert.True(cancelled.CancelAcknowledged);
                Assert.Null(cancelled.Response);
                Assert.Equal(0, client.Broker.MsgHistory.GetAllMessageIds("news").Size);

                // Because the cancelled receive recorded nothing, t1 is still delivered once. A
                // second receive then gets nothing, so a completed receive is not repeated.
                Assert.Equal(1, client.Receive("news", 0, true).Response.MessageCount);
                Assert.Equal(0, client.Receive("news", 0, true).Response.MessageCount);
                // Not receiving t1 again does not mean it left the server; it is still stored
                // there.
                Assert.NotNull(client.ServerMessage("t1"));
            }
        }

        [Fact]
        public void LimitIsKept() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                client.Send(MessagingClient.NewMessage("l1", "news", "1"), MessagingClient.NewMessage("l2", "news", "2"),
                    MessagingClient.NewMessage("l3", "news", "3"));

                // With three messages and a limit of 2, the first receive returns two of them and
                // the next one begins with l3, so the first two are not handed out again.
                Assert.Equal(2, client.Receive("news", 2, false).Response.MessageCount);
                Assert.Equal("l3", client.Receive("news", 2, false).Response.ReceivedMessages.GetItem(0).MessageId);
            }
        }
    }
}
