/*
 * Exercises the message actions made by MessagingActionFactory against a client's own server host,
 * checking the server's copy of each message through ServerMessage. Each test starts a client that
 * has already sent its messages on channel "news". The private helpers build actions aimed at that
 * host's URL and leave Perform to the caller where a test expects it to throw. Two tests cover
 * SoapExceptionTranslator: one feeds it fault detail XML directly, and one redirects every kind of
 * call to a FaultServer.
 */
using System;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Types;
using Intuit.Spc.Oip.Messaging.Client.Protocol;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Criteria;
using Xunit;

namespace Backend.Tests {
    /// <summary>Update, delete, suspend, transition and status through the action factory.</summary>
    public class ManageMessagesTests {
        [Fact]
        public void UpdateReplacesTheMessage() {
            using (MessagingClient client = Started("m1")) {
                SendableMessageImpl changed = MessagingClient.NewMessage("m1", "news", "changed");
                // Stage 4 differs from the 0 an untouched message keeps, so the assertion below
                // shows the update carried the delivery directives as well as the payload.
                changed.DeliveryDirectives.MessageStage = 4;
                Crud(client, MessageCrudAction.CRUD_UPDATE, changed).Perform();

                Assert.Equal("changed", Encoding.UTF8.GetString(client.ServerMessage("m1").payload.data));
                Assert.Equal((short)4, client.ServerMessage("m1").deliveryDirectives.messageStage);
            }
        }

        [Fact]
        public void DeleteRemovesTheMessage() {
            using (MessagingClient client = Started("m1")) {
                // A delete names its target through MessageId; Crud with no messages hands it an
                // empty list.
                MessageCrudAction delete = Crud(client, MessageCrudAction.CRUD_DELETE);
                delete.MessageId = "m1";
                delete.Perform();

                Assert.Null(client.ServerMessage("m1"));
            }
        }

        [Fact]
        public void SuspendedMessageIsNotDeliveredAndTheStatusFollows() {
            using (MessagingClient client = Started("m1")) {
                // The status is expected to go pending, suspended, then complete. While suspended,
                // a receive on "news" returns no messages; once resumed, it returns the one
                // message.
                Assert.Equal(MessageStatusEnum.STATUS_PENDING, Status(client, "m1"));
                Suspend(client, "m1", true);
                MessageUtilAction isSuspended = Util(client, MessageUtilAction.UTIL_IS_SUSPEND, "m1");
                isSuspended.Perform();
                Assert.True(isSuspended.ResponseIsSuspended);
                Assert.Equal(MessageStatusEnum.STATUS_SUSPENDED, Status(client, "m1"));
                Assert.Equal(0, client.Receive("news", 0, false).Response.MessageCount);

                Suspend(client, "m1", false);
                Assert.Equal(1, client.Receive("news", 0, false).Response.MessageCount);
                Assert.Equal(MessageStatusEnum.STATUS_COMPLETE, Status(client, "m1"));
            }
        }

        [Fact]
        public void TransitionSetsTheStageOfEachMessage() {
            using (MessagingClient client = Started("m1", "m2")) {
                // Both ids go in one action, so a single Perform is expected to set the stage of
                // each.
                Transition(client, 7, "m1", "m2").Perform();

                Assert.Equal((short)7, client.ServerMessage("m1").deliveryDirectives.messageStage);
                Assert.Equal((short)7, client.ServerMessage("m2").deliveryDirectives.messageStage);
            }
        }

        [Fact]
        public void UnknownOrRepeatedIdsAreInvalidParameters() {
            using (MessagingClient client = Started("m1")) {
                // The wording differs by action: suspend and is-suspend report "MessageId not
                // found.", while get-status reports a message beginning "Server could not find a
                // message".
                Assert.Equal("MessageId not found.",
                    Assert.Throws<InvalidParameterException>(() => Suspend(client, "nope", true)).Message);
                Assert.Equal("MessageId not found.", Assert.Throws<InvalidParameterException>(
                    () => Util(client, MessageUtilAction.UTIL_IS_SUSPEND, "nope").Perform()).Message);
                Assert.StartsWith("Server could not find a message",
                    Assert.Throws<InvalidParameterException>(() => Status(client, "nope")).Message);
                // A repeated id is rejected like an unknown one.
                Assert.Throws<InvalidParameterException>(() => Transition(client, 2, "m1", "m1").Perform());
                Assert.Throws<InvalidParameterException>(() => Transition(client, 2, "m1", "nope").Perform());
                Assert.Throws<InvalidParameterException>(
                    () => Crud(client, MessageCrudAction.CRUD_UPDATE, MessagingClient.NewMessage("nope", "news", "x")).Perform());
                MessageCrudAction delete = Crud(client, MessageCrudAction.CRUD_DELETE);
                delete.MessageId = "nope";
                Assert.Throws<InvalidParameterException>(() => delete.Perform());
                // m1 still has stage 0, so the rejected transitions that named m1 left it
                // unchanged.
                Assert.Equal((short)0, client.ServerMessage("m1").deliveryDirectives.messageStage);
            }
        }

        [Fact]
        public void TranslatorChoosesTheExceptionByTheFaultsClassName() {
            // The translator chooses the exception type from the local name of the detail element,
            // whatever its namespace.
            Assert.IsType<InconsistentUsageException>(Translate("<ns1:ChannelFullException xmlns:ns1=\"urn:x\">full</ns1:ChannelFullException>"));
            Assert.IsType<InvalidParameterException>(Translate("<ns1:MessageDoesNotExistException xmlns:ns1=\"urn:x\">m</ns1:MessageDoesNotExistException>"));
            Assert.IsType<TransientMessagingException>(Translate("<ns1:TransientServerException xmlns:ns1=\"urn:x\">busy</ns1:TransientServerException>"));
            OipClientException unknown = Translate("<ns1:OddException xmlns:ns1=\"urn:x\">odd</ns1:OddException>");
            Assert.IsType<GeneralOipException>(unknown);
            // An unknown name gives a GeneralOipException whose message is the prepended text, the
            // SoapException message, and the class name in brackets.
            Assert.Equal("Before. fault text [OddException]", unknown.Message);

            // With no XML, ClassName falls back to the wrapped exception's type name.
            SoapExceptionTranslator noXml = new SoapExceptionTranslator(new InvalidOperationException("no detail"));
            Assert.IsType<GeneralOipException>(noXml.TranslatedException);
            Assert.Equal("InvalidOperationException", noXml.ClassName);

            SoapExceptionTranslator group = new SoapExceptionTranslator(new InvalidOperationException("no group"));
            // Setting XMLString after construction still decides the translation, because
            // TranslatedException is read afterwards.
            group.XMLString = "<ns1:AssociatedGroupDoesNotExistException xmlns:ns1=\"urn:x\">g</ns1:AssociatedGroupDoesNotExistException>";
            Assert.StartsWith("Specified product is unknown", group.TranslatedException.Message);
        }

        [Fact]
        public void FaultsWithoutDetailAreTranslatedOnEveryCall() {
            // FaultServer("") answers with a server fault that has no detail element, so no class
            // name can be taken from XML.
            using (MessagingClient client = Started("m1"))
            using (FaultServer faults = new FaultServer("")) {
                // Changing the configured URL after the processor has started is expected to send
                // the job-driven Send and Receive calls to the fault server.
                client.Config.ServiceUrl = faults.Url;
                Assert.IsType<GeneralOipException>(client.Send(MessagingClient.NewMessage("m2", "news", "x")).Exception);
                OipClientException received = client.Receive("news", 0, false).Exception;
                Assert.IsType<GeneralOipException>(received);
                // The receive error is expected to name the channel it was for.
                Assert.Contains("channel news", received.Message);

                MessageCrudAction delete = Crud(client, MessageCrudAction.CRUD_DELETE);
                delete.MessageId = "m1";
                SearchMessagesAction search = MessagingActionFactory.CreateSearchMessagesAction();
                search.Criteria = new FindByIdCriteria("m1");
                foreach (AbstractMessagingAction action in new AbstractMessagingAction[] {
                    Crud(client, MessageCrudAction.CRUD_UPDATE, MessagingClient.NewMessage("m1", "news", "y")), delete,
                    Util(client, MessageUtilAction.UTIL_GET_STATUS, "m1"), search }) {
                    // Actions carry their own URL, so each is redirected one by one. Each must
                    // throw a GeneralOipException rather than report through a listener.
                    action.ServiceUrl = faults.Url;
                    Assert.IsType<GeneralOipException>(Record.Exception(() => action.Perform()));
                }
            }
        }

        private static OipClientException Translate(string detailXml) {
            XmlDocument doc = new XmlDocument();
            XmlElement detail = doc.CreateElement("detail");
            detail.InnerXml = detailXml;
            // The detail element goes into a server-code SoapException, and its inner XML is
            // passed to the translator the same way a caller would take it from a caught fault.
            SoapException fault = new SoapException("fault text", SoapException.ServerFaultCode, "", detail);
            SoapExceptionTranslator translator = new SoapExceptionTranslator(fault);
            translator.XMLString = fault.Detail.InnerXml;
            // PrependMessage runs before TranslatedException is read, so the prefix appears in the
            // message checked above.
            translator.PrependMessage("Before.");
            return translator.TranslatedException;
        }

        private static MessagingClient Started(params string[] ids) {
            MessagingClient client = new MessagingClient();
            // The worker thread starts first; each Send then waits for its job to end, so every id
            // is on the server once this returns.
            client.StartProcessor();
            foreach (string id in ids) {
                client.Send(MessagingClient.NewMessage(id, "news", "text of " + id));
            }
            return client;
        }

        private static MessageCrudAction Crud(MessagingClient client, string type, params SendableMessageImpl[] messages) {
            MessageCrudAction action = MessagingActionFactory.CreateMessageCrudAction();
            action.ServiceUrl = client.Server.Url;
            action.CrudType = type;
            // An empty params array gives an empty list, which is what a delete built through here
            // carries.
            action.SendableMessages = MessagingClient.List(messages);
            return action;
        }

        private static MessageUtilAction Util(MessagingClient client, string type, string id) {
            MessageUtilAction action = MessagingActionFactory.CreateMessageUtilAction();
            action.ServiceUrl = client.Server.Url;
            action.UtilType = type;
            action.MessageId = id;
            return action;
        }

        private static void Suspend(MessagingClient client, string id, bool suspended) {
            MessageUtilAction action = Util(client, MessageUtilAction.UTIL_SUSPEND, id);
            action.UpdateSuspendedValue = suspended;
            action.Perform();
        }

        private static MessageStatusEnum Status(MessagingClient client, string id) {
            MessageUtilAction action = Util(client, MessageUtilAction.UTIL_GET_STATUS, id);
            action.Perform();
            return action.ResponseGetStatus;
        }

        private static MessageUtilAction Transition(MessagingClient client, int stage, params string[] ids) {
            // A transition names its messages through MessageIds, so the single MessageId is left
            // null.
            MessageUtilAction action = Util(client, MessageUtilAction.UTIL_TRANSITION_STAGE, null);
            SpcfArrayList<string> idList = new SpcfArrayList<string>();
            foreach (string id in ids) {
                idList.Add(id);
            }
            action.MessageIds = idList;
            action.UpdateStageValue = stage;
            // The action is returned without Perform, so tests can either run it or assert that
            // running it throws.
            return action;
        }
    }
}
