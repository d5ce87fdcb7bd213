namespace Intuit.Spc.Oip.Messaging.Client.Core {
    /// <summary>The settings the brokers are made from.</summary>
    public interface IInternalOIPConfiguration {
        /// <summary>The folder under which the client keeps its stores and downloads.</summary>
        string PersistencePath { get; }

        /// <summary>The customer the client acts for; owner of its download jobs.</summary>
        string CustomerId { get; }

        /// <summary>The URL of the OIP messaging server, e.g. http://127.0.0.1:8080/.</summary>
        string ServiceUrl { get; }
    }
}
