using System;

namespace Intuit.Spc.Oip.Messaging.Client.Externalapi.Types {
    /// <summary>Turns the enum names that travel on the wire back into enums.</summary>
    public class EnumHelper {
        /// <summary>The priority of that name; null gives DEFAULT.</summary>
        public static PriorityEnum ValueOfPriority(string name) {
            if (name == null) {
                return PriorityEnum.DEFAULT;
            }
            return (PriorityEnum)Enum.Parse(typeof(PriorityEnum), name);
        }

        public static MessageStatusEnum ValueOfMessageStatus(string name) {
            return (MessageStatusEnum)Enum.Parse(typeof(MessageStatusEnum), name);
        }
    }
}
