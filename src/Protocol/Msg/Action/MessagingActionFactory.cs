namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action {
    /// <summary>The factory of the messaging actions: the one way to get each platform-specific action.</summary>
    public class MessagingActionFactory {
        public static MessageCrudAction CreateMessageCrudAction() {
            return new MessageCrudActionSpecific();
        }

        public static MessageUtilAction CreateMessageUtilAction() {
            return new MessageUtilActionSpecific();
        }

        public static ServerInfoAction CreateServerInfoAction() {
            return new ServerInfoActionSpecific();
        }

        public static SearchMessagesAction CreateSearchMessagesAction() {
            return new SearchMessagesActionSpecific();
        }
    }
}
