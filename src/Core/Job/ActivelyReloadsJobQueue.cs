/*
 * Keeps jobs in a linked list guarded by locking the list itself, so calls from several threads do
 * not interleave. Push writes each DeliveryJob through the PersistenceManager before it joins the
 * list, while other job kinds live only in memory. Peek and Pop work from the front, so jobs come
 * out in push order.
 */
using System.Collections.Generic;
using Intuit.Spc.Foundations.Portability.Reflect;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Job {
    /// <summary>A FIFO job queue that stores each DeliveryJob pushed to it, so a restart finds it again.</summary>
    public class ActivelyReloadsJobQueue : IJobQueue {
        internal PersistenceManager mPerMan;
        internal LinkedList<AbstractJob> mJobs = new LinkedList<AbstractJob>();

        public ActivelyReloadsJobQueue(PersistenceManager perMan) {
            mPerMan = perMan;
        }

        public virtual AbstractJob Peek() {
            lock (mJobs) {
                return mJobs.Count == 0 ? null : mJobs.First.Value;
            }
        }

        public virtual AbstractJob Pop() {
            lock (mJobs) {
                // Peek locks mJobs again, but C# locks are reentrant, so the nested lock does not
                // block.
                AbstractJob job = Peek();
                if (job != null) {
                    mJobs.RemoveFirst();
                }
                return job;
            }
        }

        public virtual void Push(AbstractJob job) {
            if (job is DeliveryJob) {
                // The store happens outside the list lock; if it throws, the job is never added to
                // the list.
                mPerMan.StoreDeliveryJob((DeliveryJob)job);
            }
            lock (mJobs) {
                mJobs.AddLast(job);
            }
        }

        public virtual int ClearJobsOfType(string className) {
            lock (mJobs) {
                int before = mJobs.Count;
                // Iterates over a copy, because removing from a LinkedList while enumerating it
                // throws.
                foreach (AbstractJob job in new List<AbstractJob>(mJobs)) {
                    if (SpcfClass.ClassNameForObject(job).Equals(className)) {
                        mJobs.Remove(job);
                    }
                }
                // With 5 jobs of which 2 match, 3 remain and 2 is returned.
                return before - mJobs.Count;
            }
        }

        public virtual int Size {
            get {
                lock (mJobs) {
                    return mJobs.Count;
                }
            }
        }
    }
}
