using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>The messages sent to the server in one call, each with its directives.</summary>
    public class BundleImpl {
        internal SpcfArrayList<ISendableMessage> mMessages = new SpcfArrayList<ISendableMessage>();

        public virtual void Add(SendableMessageImpl message, DeliveryDirectivesImpl directives) {
            message.DeliveryDirectives = directives;
            mMessages.Add(message);
        }

        public virtual SpcfList<ISendableMessage> Messages {
            get { return mMessages; }
        }
    }
}
