/*
 * Runs TransferBrokerImpl's direct HTTP path against a local HttpFileServer. Brokers are built
 * from the test directory, an owner and false rather than from a configuration. Jobs start
 * SUSPENDED, run after ResumeJob, end in COMPLETED rather than READY_FOR_READ, and are finalized
 * to paths under out/. Other tests cover range resumes, the limits this path refuses, cancelling
 * with temporary-file removal, and reloading a persisted job through a second
 * HTTPDownloadManagerSpecific.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer;
using Xunit;

namespace Backend.Tests {
    /// <summary>Downloads without the download service, straight over HTTP into Transfer/.</summary>
    public class DirectDownloadTests : IDisposable {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly HttpFileServer mServer = new HttpFileServer();
        private readonly List<Action> mCleanup = new List<Action>();

        /// <summary>
        /// Created before any broker runs; AFileThatCannotBeWrittenReleasesItsConnection deletes it
        /// so that every write fails.
        /// </summary>
        public DirectDownloadTests() {
            Directory.CreateDirectory(Path.Combine(mDir, "Transfer"));
        }

        public void Dispose() {
            foreach (Action cleanup in mCleanup) cleanup();
            mServer.Dispose();
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void DownloadsEveryFileOfAJobAndFinalizesIt() {
            byte[] a = mServer.Serve("a.bin", 100000), b = mServer.Serve("b.bin", 3000);
            TransferBrokerImpl broker = NewBroker();
            string id = broker.AddJob(NewJob("a.bin", "b.bin")).ID;
            // Jobs added on this path start SUSPENDED and only run after ResumeJob.
            Assert.Equal(DownloadJobStateEnum.SUSPENDED, Job(broker, id).Status);

            broker.ResumeJob(id);
            Waiting.Until(() => Job(broker, id).Status == DownloadJobStateEnum.COMPLETED, "COMPLETED");
            broker.FinalizeJob(id);

            Assert.Equal(a, File.ReadAllBytes(Local("a.bin")));
            Assert.Equal(b, File.ReadAllBytes(Local("b.bin")));
            Assert.Null(broker.GetJobByID(id));
        }

        [Fact]
        public void ResumesASuspendedTransferWithARangeRequest() {
            byte[] done = mServer.Serve("done.bin", 3000), data = mServer.Serve("slow.bin", 256 * 1024);
            // Slowing slow.bin (256 * 1024 = 262,144 bytes) keeps it in mid-transfer long enough
            // to be suspended after its first bytes arrive.
            mServer.SetSlow("slow.bin", 25);
            TransferBrokerImpl broker = NewBroker();
            string id = broker.AddJob(NewJob("done.bin", "slow.bin")).ID;
            DownloadFileImpl file = Job(broker, id).Files.GetItem(1);

            broker.ResumeJob(id);
            Waiting.Until(() => file.BytesTransferred > 0, "the first bytes");
            broker.SuspendJob(id);
            // BytesTransferred can still rise after SuspendJob returns, so it is read once it has
            // held still. It must lie strictly between 0 and the full length for the resume to be
            // a real partial one.
            long partial = WaitUntilStable(() => file.BytesTransferred);
            Assert.InRange(partial, 1, data.Length - 1);

            broker.ResumeJob(id);
            Waiting.Until(() => Job(broker, id).Status == DownloadJobStateEnum.COMPLETED, "COMPLETED");
            DownloadFileImpl first = Job(broker, id).Files.GetItem(0);
            // done.bin finished before the suspension; resuming the job must not restart it or put
            // it in error.
            Assert.False(first.IsInError(), "the file finished before the suspension: " + first.ErrorDescription);
            broker.FinalizeJob(id);

            Assert.Equal(data, File.ReadAllBytes(Local("slow.bin")));
            Assert.Equal(done, File.ReadAllBytes(Local("done.bin")));
            // The resume must ask for the rest with an open-ended range from the stable count; for
            // example, if 131072 bytes had arrived, the header is "bytes=131072-".
            Assert.Contains("bytes=" + partial + "-", mServer.RangeHeaders);

            mServer.Serve("big.bin", 3000);
            string big = broker.AddJob(NewJob("big.bin")).ID;
            // 3000000000 is above int.MaxValue (2,147,483,647), so the offset must stay a long all
            // the way into the header checked below.
            Job(broker, big).Files.GetItem(0).BytesTransferred = 3000000000L; // a partial file past 2 GB
            broker.ResumeJob(big);
            Waiting.Until(() => Job(broker, big).Status == DownloadJobStateEnum.COMPLETED, "COMPLETED");
            Assert.Contains("bytes=3000000000-", mServer.RangeHeaders);
        }

        [Fact]
        public void AMissingFileEndsInErrorWhileTheJobCompletes() {
            byte[] good = mServer.Serve("good.bin", 5000);
            TransferBrokerImpl broker = NewBroker();
            string id = broker.AddJob(NewJob("missing.bin", "good.bin")).ID;

            broker.ResumeJob(id);
            Waiting.Until(() => Job(broker, id).Status == DownloadJobStateEnum.COMPLETED, "COMPLETED");
            // The missing file comes first this time, so a failed file must not stop the later
            // files of the same job.
            Assert.True(Job(broker, id).Files.GetItem(0).IsInError());
            Assert.False(Job(broker, id).Files.GetItem(1).IsInError());
            broker.FinalizeJob(id);

            // Finalizing leaves no local file for the failed download.
            Assert.False(File.Exists(Local("missing.bin")));
            Assert.Equal(good, File.ReadAllBytes(Local("good.bin")));
        }

        [Fact]
        public void AFileThatCannotBeWrittenReleasesItsConnection() {
            mServer.Serve("a.bin", 5000);
            // With Transfer/ gone every write fails; with three files, the job reaching COMPLETED
            // is the test's sign that each failed file gave up its connection.
            Directory.Delete(Path.Combine(mDir, "Transfer"));
            TransferBrokerImpl broker = NewBroker();
            string id = broker.AddJob(NewJob("a.bin", "a.bin", "a.bin")).ID;

            broker.ResumeJob(id);
            Waiting.Until(() => Job(broker, id).Status == DownloadJobStateEnum.COMPLETED, "COMPLETED");
            // Each file is expected to carry SYSTEM_ERROR as its ErrorCode.
            Assert.All(Job(broker, id).Files, f => Assert.Equal((int)DownloadFileErrorEnum.SYSTEM_ERROR, f.ErrorCode));
        }

        [Fact]
        public void RefusesWhatTheDirectPathCannotDo() {
            TransferBrokerImpl broker = NewBroker();
            DownloadJobImpl normal = NewJob("a.bin");
            normal.Priority = DownloadPriorityEnum.NORMAL;
            // NORMAL is refused at AddJob and no job may be left behind; the next job keeps
            // NewJob's priority, is accepted and reads back as FOREGROUND below.
            Assert.Throws<InvalidDownloadPriorityException>(() => broker.AddJob(normal));
            Assert.Equal(0, broker.Jobs.Size);

            string id = broker.AddJob(NewJob("a.bin")).ID;
            // The no-progress timeout must lie in 1 to 7300 * 86400 = 630,720,000. Zero,
            // 630,720,001 and an unknown id are all refused, and the top value is stored exactly
            // as given.
            Assert.Throws<InconsistentUsageException>(() => broker.AdjustJobNoProgressTimeout(id, 0));
            Assert.Throws<InconsistentUsageException>(() => broker.AdjustJobNoProgressTimeout(id, 7300 * 86400 + 1));
            Assert.Throws<InconsistentUsageException>(() => broker.AdjustJobNoProgressTimeout("no-such-job", 60));
            broker.AdjustJobNoProgressTimeout(id, 7300 * 86400);
            Assert.Equal(7300 * 86400, Job(broker, id).NoProgressTimeout);

            // Moving the job to HIGH is refused, and its priority stays FOREGROUND.
            Assert.Throws<InvalidDownloadPriorityException>(() => broker.AdjustJobPriority(id, DownloadPriorityEnum.HIGH));
            Assert.Equal(DownloadPriorityEnum.FOREGROUND, Job(broker, id).Priority);

            // With UsageEnabled false the broker refuses both resuming and adding jobs.
            broker.UsageEnabled = false;
            Assert.Throws<InconsistentUsageException>(() => broker.ResumeJob(id));
            Assert.Throws<InconsistentUsageException>(() => broker.AddJob(NewJob("b.bin")));
        }

        [Fact]
        public void CancelDropsJobsAndTheirTemporaryFiles() {
            mServer.Serve("a.bin", 20000);
            mServer.Serve("b.bin", 20000);
            TransferBrokerImpl broker = NewBroker();
            string id = broker.AddJob(NewJob("a.bin", "b.bin")).ID;
            broker.ResumeJob(id);
            Waiting.Until(() => Job(broker, id).Status == DownloadJobStateEnum.COMPLETED, "COMPLETED");
            // After COMPLETED but before FinalizeJob the data sits at each file's TemporaryName;
            // CancelJob must drop the job and delete these files.
            string[] temporaries = Job(broker, id).Files.Select(f => f.TemporaryName).ToArray();
            Assert.All(temporaries, t => Assert.True(File.Exists(t)));

            broker.CancelJob(id);
            Assert.Null(broker.GetJobByID(id));
            Assert.All(temporaries, t => Assert.False(File.Exists(t)));

            broker.AddJob(NewJob("a.bin"));
            broker.AddJob(NewJob("b.bin"));
            // CancelAllJobs also removes jobs that were never resumed.
            broker.CancelAllJobs();
            Assert.Equal(0, broker.Jobs.Size);
        }

        [Fact]
        public void ANewManagerReloadsAPersistedJobAndFinishesIt() {
            byte[] data = mServer.Serve("a.bin", 50000);
            PersistenceManager perMan = NewPersistenceManager();
            // Both managers share the directory, the owner and a PersistenceManager over the same
            // place. The first manager and its persistence are closed before the second is built,
            // so the second knows the job only from what was stored.
            HTTPDownloadManagerSpecific first = new HTTPDownloadManagerSpecific(mDir, "owner", perMan, false);
            mCleanup.Add(first.DeInitialize);
            DownloadJobImpl job = NewJob("a.bin");
            first.AddJob(job);
            first.DeInitialize();
            perMan.Deinitialize();

            HTTPDownloadManagerSpecific second = new HTTPDownloadManagerSpecific(mDir, "owner", NewPersistenceManager(), false);
            mCleanup.Add(second.DeInitialize);
            DownloadJobImpl loaded = second.GetJobByID(job.ID);
            Assert.NotNull(loaded);
            Assert.Equal(1, second.Jobs.Size);

            second.ResumeJob(job.ID);
            // loaded is the second manager's own object, so its Status is polled directly.
            Waiting.Until(() => loaded.Status == DownloadJobStateEnum.COMPLETED, "COMPLETED");
            second.FinalizeJob(job.ID);
            Assert.Equal(data, File.ReadAllBytes(Local("a.bin")));
        }

        private TransferBrokerImpl NewBroker() {
            // Every broker shares the test directory and the owner "owner", and is deinitialized
            // in Dispose.
            TransferBrokerImpl broker = new TransferBrokerImpl(mDir, "owner", false);
            mCleanup.Add(broker.Deinitialize);
            return broker;
        }

        private PersistenceManager NewPersistenceManager() {
            PersistenceManager perMan = new PersistenceManager();
            // Each call opens persistence over the same directory and the same "Transfer" name, so
            // the two managers in the reload test read the same stored jobs.
            perMan.Initialize(mDir, "Transfer", false, false, "broker");
            return perMan;
        }

        private DownloadJobImpl NewJob(params string[] names) {
            DownloadJobImpl job = new DownloadJobImpl();
            foreach (string name in names) {
                job.AddFile(new DownloadFileImpl(Local(name), mServer.BaseUrl + name));
            }
            return job;
        }

        private string Local(string name) {
            return Path.Combine(mDir, "out", name);
        }

        private static DownloadJobImpl Job(TransferBrokerImpl broker, string id) {
            return (DownloadJobImpl)broker.GetJobByID(id);
        }


        /// <summary>Waits until the value has not changed for half a second, and returns it.</summary>
        private static long WaitUntilStable(Func<long> value) {
            long last = value();
            DateTime changed = DateTime.UtcNow, deadline = changed.AddSeconds(30);
            // The clock restarts at each change. For example, readings 10, 40, 40, … return 40
            // about 500 ms after 40 first appears, and values still changing after 30 s fail the
            // assertion.
            while (DateTime.UtcNow - changed < TimeSpan.FromMilliseconds(500)) {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for the transfer to stop");
                Thread.Sleep(20);
                long now = value();
                if (now != last) {
                    last = now;
                    changed = DateTime.UtcNow;
                }
            }
            return last;
        }
    }
}
