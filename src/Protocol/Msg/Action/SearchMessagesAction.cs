using System;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Criteria;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action
{
    /// <summary>
    /// Implementation of SEARCH_MESSAGES action, which hits getMessages SOAP service.
    /// Uses in internalPerformAction template.
    ///
    /// </summary>
    public abstract class SearchMessagesAction : AbstractMessagingAction, ISearchMessagesAction
    {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof (SearchMessagesAction));


        /// <summary>
        /// The OO Criteria object for the proving the search conditions.
        /// </summary>
        protected
        ICriteria mCriteria;

        /// <summary>
        /// An array of SendableMessage objects that match the search results.
        /// </summary>
        protected
        ISendableMessage[] mResponseMessages;


        /// <summary>
        /// Basic ctor.
        /// </summary>
        public SearchMessagesAction()
        {
        }

        /// <summary>
        /// The core logic of the action.
        /// Don't call this directly.  Let Perform call this.
        /// </summary>

        protected abstract override void InternalPerform();

        /// <summary>
        /// The search criteria.
        /// </summary>
        public virtual ICriteria Criteria
        {
            set { mCriteria = value; }
            get { return mCriteria; }
        }

        /// <summary>
        /// The results from the search.
        /// May contain nothing if no messages met the criteria.
        /// </summary>
        public virtual ISendableMessage[] ResponseObjectSpecific
        {
            // This reads through the virtual ResponseObject, so the empty-array fallback applies
            // here too. A subclass that overrides ResponseObject to return some other type makes
            // this cast throw InvalidCastException.
            get { return (ISendableMessage[]) ResponseObject; }
        }

        /// <summary>
        /// Retrieves a reference to ISendableMessages matching the specified query.
        /// </summary> 
        public override Object ResponseObject
        {
            get
            {
                // Before Perform has run, or if no array was stored, this returns an empty array
                // instead of null, so callers can iterate the result without a null test. A new
                // empty array is created on every such call.
                if (mResponseMessages == null)
                {
                    return new ISendableMessage[0];
                }
                return mResponseMessages;
            }
        }
    }
}
