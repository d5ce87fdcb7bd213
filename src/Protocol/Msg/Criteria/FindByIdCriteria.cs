/*
 * Criteria object that only holds the message id to look up and reports it through Id and
 * ToString; it does no matching itself.
 */
using System;

using Intuit.Spc.Foundations.Primary.Logging;


namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Criteria {
    /// <summary>Finds requested messages or info by their messageId</summary>
    public class FindByIdCriteria : ICriteria {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(FindByIdCriteria));

        internal string mId;
        public FindByIdCriteria(string id) {
            mId = id;
        }



        public virtual string Id {
            get {
                return mId;
            }

            
        }

        public override string ToString() {
            // Example: id "m1" gives "FindById[m1]"; a null id gives "FindById[]".
            return "FindById[" + mId + "]";
        }
    }
}
