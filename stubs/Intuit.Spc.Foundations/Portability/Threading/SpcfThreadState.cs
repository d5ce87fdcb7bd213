// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability.Threading
{
    /// <summary>The state of a SpcfThread.</summary>
    public sealed class SpcfThreadState
    {
        public static readonly SpcfThreadState Unstarted = new SpcfThreadState("Unstarted");
        public static readonly SpcfThreadState Running = new SpcfThreadState("Running");
        public static readonly SpcfThreadState WaitSleepJoin = new SpcfThreadState("WaitSleepJoin");
        public static readonly SpcfThreadState Stopped = new SpcfThreadState("Stopped");

        private readonly string mName;

        private SpcfThreadState(string name)
        {
            mName = name;
        }

        public override string ToString()
        {
            return mName;
        }
    }
}
