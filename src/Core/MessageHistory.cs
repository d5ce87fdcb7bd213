using Intuit.Spc.Foundations.Portability.Collections;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>The ids of the messages received, per channel, so they are not delivered twice.</summary>
    public class MessageHistory {
        internal SpcfHashMap<string, SpcfArrayList<string>> mMessageIds = new SpcfHashMap<string, SpcfArrayList<string>>();

        public virtual SpcfCollection<string> AllChannelNameList {
            get { return mMessageIds.KeyList; }
        }

        /// <summary>The ids received on the channel, oldest first (empty for an unknown channel).</summary>
        public virtual SpcfCollection<string> GetAllMessageIds(string channel) {
            SpcfArrayList<string> ids = mMessageIds.GetItem(channel);
            return ids ?? new SpcfArrayList<string>();
        }

        public virtual void AddMessage(string channel, string messageId) {
            SpcfArrayList<string> ids = mMessageIds.GetItem(channel);
            if (ids == null) {
                ids = new SpcfArrayList<string>();
                mMessageIds.Add(channel, ids);
            }
            ids.Add(messageId);
        }

        /// <returns>whether the id was in the channel's history</returns>
        public virtual bool RemoveMessage(string channel, string messageId) {
            SpcfArrayList<string> ids = mMessageIds.GetItem(channel);
            for (int i = 0; ids != null && i < ids.Size; i++) {
                if (ids.GetItem(i).Equals(messageId)) {
                    ids.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
    }
}
