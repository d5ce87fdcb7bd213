// Part of the stand-in for the Windows BITS service and its COM interop: the manager and the enumerators.
using System;
using System.Collections.Generic;

namespace BackgroundCopyManager
{
    /// <summary>
    /// The BITS manager. All instances share one process-wide job list, as they would share the service.
    /// </summary>
    public class BackgroundCopyManagerClass : IBackgroundCopyManager
    {
        private static readonly List<BackgroundCopyJob> sJobs = new List<BackgroundCopyJob>();

        /// <summary>
        /// Creates a suspended download job and adds it to the job list.
        /// </summary>
        public void CreateJob(string displayName, BG_JOB_TYPE type, out GUID jobId, out IBackgroundCopyJob job)
        {
            BackgroundCopyJob newJob = new BackgroundCopyJob(displayName);
            lock (sJobs) sJobs.Add(newJob);
            newJob.GetId(out jobId);
            job = newJob;
        }

        /// <summary>
        /// Enumerates a snapshot of the job list (every job belongs to this process, so the flags change nothing).
        /// </summary>
        public void EnumJobs(uint flags, out IEnumBackgroundCopyJobs jobs)
        {
            lock (sJobs) jobs = new BitsEnumerator(sJobs.ToArray());
        }

        /// <summary>
        /// Drops a cancelled or completed job from the job list.
        /// </summary>
        internal static void Remove(BackgroundCopyJob job)
        {
            lock (sJobs) sJobs.Remove(job);
        }
    }

    /// <summary>
    /// Walks a snapshot of jobs or files, one at a time.
    /// </summary>
    internal class BitsEnumerator : IEnumBackgroundCopyJobs, IEnumBackgroundCopyFiles
    {
        private object[] mItems;
        private int mNext;

        public BitsEnumerator(object[] items)
        {
            mItems = items;
        }

        public void Next(uint celt, out IBackgroundCopyJob job, ref uint fetched)
        {
            job = (IBackgroundCopyJob)Take(ref fetched);
        }

        public void Next(uint celt, out IBackgroundCopyFile file, ref uint fetched)
        {
            file = (IBackgroundCopyFile)Take(ref fetched);
        }

        private object Take(ref uint fetched)
        {
            fetched = mNext < mItems.Length ? 1u : 0u;
            return fetched == 1 ? mItems[mNext++] : null;
        }
    }
}
