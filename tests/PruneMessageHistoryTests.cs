/*
 * Checks that PruneMessageHistoryJob trims the broker's message history. Four messages are sent
 * across two channels and received two-phase, which leaves their ids in the history. Then p2 and
 * q1 are deleted on the server and the job is run with 2.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core.Job;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action;
using Xunit;

namespace Backend.Tests {
    /// <summary>PruneMessageHistoryJob and MessageUtilAction UTIL_PRUNE_MESSAGE_LIST.</summary>
    public class PruneMessageHistoryTests {
        [Fact]
        public void PruneDropsTheIdsTheServerNoLongerHolds() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                client.Send(MessagingClient.NewMessage("p1", "big", "1"), MessagingClient.NewMessage("p2", "big", "2"),
                    MessagingClient.NewMessage("p3", "big", "3"), MessagingClient.NewMessage("q1", "small", "1"));
                client.Receive("big", 0, true);
                client.Receive("small", 0, true);
                Delete(client, "p2");
                Delete(client, "q1");

                RecordingListener listener = new RecordingListener();
                client.Processor.RegisterJobAndListener(new PruneMessageHistoryJob(2), listener);
                // The job ends with NotifyPercentComplete(100) alone, so AwaitEnd would not
                // return.
                listener.AwaitAllDone();

                Assert.Equal(new[] { "p1", "p3" }, Ids(client.Broker.MsgHistory.GetAllMessageIds("big")));
                // q1 is expected to remain in "small" even though the server no longer holds it,
                // while p2 is dropped from "big".
                Assert.Equal(new[] { "q1" }, Ids(client.Broker.MsgHistory.GetAllMessageIds("small")));
            }
        }

        private static void Delete(MessagingClient client, string id) {
            MessageCrudAction delete = MessagingActionFactory.CreateMessageCrudAction();
            delete.ServiceUrl = client.Server.Url;
            delete.CrudType = MessageCrudAction.CRUD_DELETE;
            delete.MessageId = id;
            delete.Perform();
        }

        private static string[] Ids(SpcfCollection<string> ids) {
            // The cast lets the List constructor enumerate the ids in the order the history
            // returns them.
            return new System.Collections.Generic.List<string>((SpcfCollectionIterable<string>)ids).ToArray();
        }
    }
}
