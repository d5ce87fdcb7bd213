using System;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>A job that does nothing but report itself complete.</summary>
    [Serializable]
    public class UnitTestingJob : AbstractJob {
    }
}
