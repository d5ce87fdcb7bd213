namespace Intuit.Spc.Oip.Messaging.Client.Externalapi {
    /// <summary>The caller's context a job is queued under; handed on to the broker with the job.</summary>
    public interface IClientContext {
    }
}
