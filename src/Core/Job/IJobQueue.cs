namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>The jobs waiting for the job worker.</summary>
    public interface IJobQueue {
        /// <summary>The next job, left on the queue; null when empty.</summary>
        AbstractJob Peek();

        /// <summary>The next job, taken off the queue; null when empty.</summary>
        AbstractJob Pop();

        void Push(AbstractJob job);

        /// <returns>how many jobs of that class name were removed</returns>
        int ClearJobsOfType(string className);

        int Size { get; }
    }
}
