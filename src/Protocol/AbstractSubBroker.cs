/*
 * Holds the state a sub-broker shares with its subclasses: a dependencies-valid flag, a
 * usage-enabled flag and a broker id. Setters store each flag and log the change at trace level,
 * and AssertUsageEnabled turns a disabled flag into an exception.
 */
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol {
    public class AbstractSubBroker {
        private static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(AbstractSubBroker));
        /// <summary>
        /// Starts false, so dependencies count as invalid until the setter marks them valid.
        /// </summary>
        internal bool mDependenciesValid = false;
        /// <summary>
        /// Has no setter; unless assembly code assigns it, OipBrokerId returns null.
        /// </summary>
        internal string mOipBrokerId = null;
        internal bool mUsageEnabled = true;

        public AbstractSubBroker() {
        }

        public virtual bool IsDependenciesValid() {
            return mDependenciesValid;
        }

        public virtual bool IsUsageEnabled() {
            return mUsageEnabled;
        }

        /// <summary>
        /// Throws InconsistentUsageException when usage is disabled and returns silently otherwise.
        /// </summary>
        protected virtual void AssertUsageEnabled() {
            if (!mUsageEnabled) {
                string text = "This Broker cannot be used because usage has been disabled. ";
                text += "Has the OipBroker been deinitialized?";
                throw new InconsistentUsageException(text);
            }
        }

        /// <summary>
        /// Write-only; read the flag through IsDependenciesValid.
        /// </summary>
        public virtual bool DependenciesValid {
            set {
                mDependenciesValid = value;
                logger.Trace("Broker set dependencies valid to " + value);
            }
        }

        public virtual bool UsageEnabled {
            set {
                mUsageEnabled = value;
                logger.Trace("Broker set usageEnabled to " + value);
            }
        }

        public virtual string OipBrokerId {
            get {
                return mOipBrokerId;
            }
        }
    }
}
