#region

using System;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Externalapi;

#endregion

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Msg.Action
{
    /// <summary>
    /// Base class for all IMessagingActions.
    ///
    /// </summary>
    public abstract class AbstractMessagingAction : IMessagingAction
    {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof (AbstractMessagingAction));

        /// <summary>
        /// The owning client context for this particular action.
        /// </summary>
        protected
        IClientContext mClientContext;

        /// <summary>
        /// The URL on which the server is listening.
        /// </summary>
        protected
        String mServiceUrl;

        /// <summary>
        /// The number of milliseconds that the action will wait before giving up and timing out.
        ///  </summary>
        protected
        int mTimeoutMillis = 60000;

        /// <summary>
        /// Flag toggling whether or not to actually execute this action on the server.
        /// </summary>
        protected
        bool mInStubMode;

        /// <summary>
        /// Base ctor for all actions.
        ///
        /// </summary>
        public AbstractMessagingAction()
        {
        }


        /// <summary>
        /// Sets up and executes the action.
        /// This method is blocking -- meaning it does not return control until the action is completed.
        /// If this action can be completed
        ///  then it will return normally.
        /// If an error occurs during execution
        /// an exception will be thrown.  Check the derived hierarchy
        /// for
        /// specific reasons, but generally speaking some internal state was wrong and the result of this
        /// action can not be trusted.
        /// If this action can't be completed because of a communication or
        /// other transient problem, then an exception will also be thrown.  Check the derived
        /// hierarchy for specific reasons.
        /// <br/><br/>
        /// This method is a template method, which means that the detailed implementation will be defined in subclasses and
        ///  depend on the following: <br/>
        /// 1) whether website service
        /// interfaces ware defined for this version of the software
        /// 2) whether the build is for SOAP or "native" connectivity
        /// <br/><br/>
        /// The factory setups up the response object so that the results can be accessed after the return from this method.

        /// </summary>
        public virtual void Perform()
        {
            // Perform adds no behaviour of its own, so everything an action does comes from the
            // subclass's InternalPerform. An override of Perform that skips this call skips the
            // action entirely.
            InternalPerform();
        }

        /// <summary>
        /// The client context that called this action.
        /// </summary>
        public virtual IClientContext ClientContext
        {
            // The context is stored as given, with no null check, and a later assignment replaces
            // it.
            set { mClientContext = value; }
            get { return mClientContext; }
        }


        /// <summary>
        /// This action's host URL on which the SPC server is listening.
        /// </summary>
        public virtual String ServiceUrl
        {
            // The URL is kept exactly as assigned, with no format or null check, so a bad value
            // only surfaces when a subclass uses it.
            set { mServiceUrl = value; }
            get { return mServiceUrl; }
        }

        /// <summary>
        /// The number of milliseconds the action will wait for a connection to the server before
        /// timing out and reporting that it can't connect.
        /// A value of 0 denotes infinity.
        /// </summary>
        public virtual int TimeoutMillis
        {
            // Any int is stored unchanged, with no range check. The field starts at 60000, which
            // is 60 seconds, and 0 is documented to mean no limit.
            set { mTimeoutMillis = value; }
            get { return mTimeoutMillis; }
        }

        /// <summary>
        /// This action would normally execute on an external SPC
        /// server (some implementation specific to this action's operation).
        /// Set this to true if you don't want this to happen
        /// for whatever reason (performance testing, development, etc.). Default value for this attribute is false.
        /// If action is in stub mode, then it typical won't even call the remote method on the server;
        /// it will just return a test object.
        /// </summary>
        public virtual bool InStubMode
        {
            // There is no getter, so subclasses read mInStubMode directly. Until this is set, the
            // field holds the bool default of false.
            set { mInStubMode = value; }
        }


        /// <summary>
        /// Returns the object corresponding to the response/results from the action.  Is typically cast to a concrete
        /// type by action specializations.
        /// You must already have executed Perform before interrogating this.
        /// </summary>
        /// <value>The result of the action execution.
        /// </value>
        public abstract Object ResponseObject { get; }


        /// <summary>
        /// Called by perform action.  Provides the guts of each Action.
        /// </summary>
        protected abstract void InternalPerform();
    }
}
