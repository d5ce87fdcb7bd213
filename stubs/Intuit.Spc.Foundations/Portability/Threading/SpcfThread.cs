// Part of the stand-in for Intuit's Foundations library (not the real one).
using System.Threading;

namespace Intuit.Spc.Foundations.Portability.Threading
{
    /// <summary>A thread running an ISpcfRunnable.</summary>
    public class SpcfThread
    {
        private readonly Thread mThread;

        private SpcfThread(Thread thread)
        {
            mThread = thread;
        }

        public static SpcfThread CreateInstance(ISpcfRunnable r)
        {
            return new SpcfThread(new Thread(r.Run));
        }

        public bool Background
        {
            get { return mThread.IsBackground; }
            set { mThread.IsBackground = value; }
        }

        public string Name
        {
            get { return mThread.Name; }
            set { mThread.Name = value; }
        }

        public void Start()
        {
            mThread.Start();
        }

        public bool Join(int millis)
        {
            return mThread.Join(millis);
        }

        public SpcfThreadState ThreadState
        {
            get
            {
                System.Threading.ThreadState state = mThread.ThreadState;
                if ((state & System.Threading.ThreadState.Unstarted) != 0)
                {
                    return SpcfThreadState.Unstarted;
                }
                if ((state & (System.Threading.ThreadState.Stopped | System.Threading.ThreadState.Aborted)) != 0)
                {
                    return SpcfThreadState.Stopped;
                }
                if ((state & System.Threading.ThreadState.WaitSleepJoin) != 0)
                {
                    return SpcfThreadState.WaitSleepJoin;
                }
                return SpcfThreadState.Running;
            }
        }

        /// <summary>Sleeps; an interrupt becomes SpcfThreadInterruptedException.</summary>
        public static void Sleep(int millis)
        {
            try
            {
                Thread.Sleep(millis);
            }
            catch (ThreadInterruptedException e)
            {
                throw new SpcfThreadInterruptedException("Thread interrupted while sleeping", e);
            }
        }
    }
}
