/*
 * Checks a search by id through SearchMessagesAction with FindByIdCriteria against the test
 * client's server. The test sends a message with a stage and a priority. It then performs one
 * MessageUtilAction twice, first to move the stage and then to suspend the message. The search
 * must return a single SendableMessageImpl that shows both changes along with the original
 * channel, payload and properties, and a search for an unknown id must return an empty array.
 */
using System.Text;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Criteria;
using Xunit;

namespace Backend.Tests {
    /// <summary>SearchMessagesActionSpecific with FindByIdCriteria.</summary>
    public class SearchMessagesTests {
        [Fact]
        public void FindsAMessageByIdWithItsStageAndSuspendedFlag() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                SendableMessageImpl sent = MessagingClient.NewMessage("f1", "news", "findable");
                // Stage 2 at sending is replaced by 5 below, so the search must report the
                // server's current stage, not the one sent.
                sent.DeliveryDirectives.MessageStage = 2;
                sent.DeliveryDirectives.Priority = PriorityEnum.HIGH;
                client.Send(sent);
                MessageUtilAction transition = MessagingActionFactory.CreateMessageUtilAction();
                transition.ServiceUrl = client.Server.Url;
                transition.UtilType = MessageUtilAction.UTIL_TRANSITION_STAGE;
                transition.MessageIds = new SpcfArrayList<string>();
                transition.MessageIds.Add("f1");
                transition.UpdateStageValue = 5;
                // The same action object is reused. The stage transition takes its ids from
                // MessageIds, while the suspend step below sets MessageId instead.
                transition.Perform();
                transition.UtilType = MessageUtilAction.UTIL_SUSPEND;
                transition.MessageId = "f1";
                transition.UpdateSuspendedValue = true;
                transition.Perform();

                ISendableMessage[] found = Search(client, "f1");

                SendableMessageImpl message = Assert.IsType<SendableMessageImpl>(Assert.Single(found));
                Assert.Equal("f1", message.MessageId);
                Assert.True(message.IsSuspended());
                Assert.Equal(5, message.DeliveryDirectives.MessageStage);
                Assert.Equal(PriorityEnum.HIGH, message.DeliveryDirectives.Priority);
                Assert.Equal("news", message.DeliveryDirectives.Channel);
                Assert.Equal("findable", Encoding.UTF8.GetString(message.Payload.PayloadBytes));
                Assert.Equal("f1", message.Payload.Properties.GetItem("id"));
                // Assert.Empty rejects null, so an unknown id must yield an empty array.
                Assert.Empty(Search(client, "unknown"));
            }
        }

        /// <summary>
        /// Runs one search on a fresh action pointed at the client's server and returns the typed
        /// result once Perform completes.
        /// </summary>
        private static ISendableMessage[] Search(MessagingClient client, string id) {
            SearchMessagesAction search = MessagingActionFactory.CreateSearchMessagesAction();
            search.ServiceUrl = client.Server.Url;
            search.Criteria = new FindByIdCriteria(id);
            search.Perform();
            return search.ResponseObjectSpecific;
        }
    }
}
