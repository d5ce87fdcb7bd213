/*
 * Names one channel whose messages are asked for; the name is fixed at construction and only read
 * afterwards.
 */
using System;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>Asks for the messages of one channel.</summary>
    [Serializable]
    public class ChannelMessagesRequestImpl : IChannelMessagesRequest {
        internal string mChannelName;

        public ChannelMessagesRequestImpl(string channelName) {
            mChannelName = channelName;
        }

        public virtual string ChannelName {
            get { return mChannelName; }
        }
    }
}
