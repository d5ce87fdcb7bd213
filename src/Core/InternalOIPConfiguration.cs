/*
 * Holds the service URL, customer id and store path as plain properties that Program fills from
 * its arguments.
 */
namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>Plain settable IInternalOIPConfiguration, made by the program.</summary>
    public class InternalOIPConfiguration : IInternalOIPConfiguration {
        public virtual string PersistencePath { get; set; }

        public virtual string CustomerId { get; set; }

        public virtual string ServiceUrl { get; set; }
    }
}
