/*
 * Tests the broker's download-service path against a local HttpFileServer. Each test builds
 * brokers with NewBroker and jobs with NewJob, resumes a job and polls with Waiting.Until for a
 * state. It then finalizes the job and compares the bytes at the Local paths with what the server
 * served. Jobs belong to an owner id, so brokers made for another owner show which jobs stay
 * hidden. Dispose cancels every job of this test's owner through a fresh broker, then runs the
 * queued deinitializers and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer;
using Xunit;

namespace Backend.Tests {
    /// <summary>
    /// Downloads through the download service (the BITS stand-in). Its job list is process-wide, so each
    /// test has its own owner and cancels what it leaves.
    /// </summary>
    public class BitsDownloadTests : IDisposable {
        /// <summary>
        /// A new temp directory for each test instance: it is the PersistencePath and also the
        /// parent of the out/ folder that Local points into, and Dispose deletes it recursively.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string mOwner = "owner-" + Guid.NewGuid().ToString("N");
        private readonly HttpFileServer mServer = new HttpFileServer();
        /// <summary>
        /// Deinitializers queued by NewBroker and by the tests; Dispose runs them in the order they
        /// were added, after cancelling jobs.
        /// </summary>
        private readonly List<Action> mCleanup = new List<Action>();

        public void Dispose() {
            // Cancelling goes through a new broker for mOwner, so it works even when a test kept
            // no broker; it runs first, while the brokers, the server and the directory still
            // exist.
            NewBroker(mOwner).CancelAllJobs();
            foreach (Action cleanup in mCleanup) cleanup();
            mServer.Dispose();
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void DownloadsEveryFileOfAJobAndFinalizesIt() {
            byte[] a = mServer.Serve("a.bin", 100000), b = mServer.Serve("b.bin", 3000);
            TransferBrokerImpl broker = NewBroker(mOwner);
            Assert.True(broker.UsingDownloadService());
            string id = broker.AddJob(NewJob(DownloadPriorityEnum.NORMAL, "a.bin", "b.bin")).ID;

            broker.ResumeJob(id);
            // On this path a finished job reports READY_FOR_READ; after FinalizeJob the bytes are
            // expected at the Local paths and GetJobByID returns null.
            Waiting.Until(() => Job(broker, id).Status == DownloadJobStateEnum.READY_FOR_READ, "READY_FOR_READ");
            broker.FinalizeJob(id);

            Assert.Equal(a, File.ReadAllBytes(Local("a.bin")));
            Assert.Equal(b, File.ReadAllBytes(Local("b.bin")));
            Assert.Null(broker.GetJobByID(id));
        }

        [Fact]
        public void AMissingFileEndsInContentError() {
            byte[] good = mServer.Serve("good.bin", 5000);
            TransferBrokerImpl broker = NewBroker(mOwner);
            DownloadJobImpl job = NewJob(DownloadPriorityEnum.NORMAL, "good.bin", "missing.bin");
            string id = broker.AddJob(job).ID;
            // Taken before the run so the test can watch this file's own state; index 1 is
            // missing.bin because NewJob adds files in argument order.
            DownloadFileImpl missing = job.Files.GetItem(1);
            NewBroker(mOwner + "-other"); // another owner's manager leaves this job's notifications alone

            broker.ResumeJob(id);
            // Waits for both conditions, because the job reaches READY_FOR_READ even though one of
            // its files fails; only the missing file is expected in error.
            Waiting.Until(() => Job(broker, id).Status == DownloadJobStateEnum.READY_FOR_READ && missing.IsInError(), "the error");
            Assert.Equal(DownloadFileStateEnum.CONTENT_ERROR, missing.State);
            // unchecked is needed because 0x80190194 is larger than int.MaxValue as a literal, so
            // it must be cast to the negative int that ErrorCodeSpecific holds.
            Assert.Equal(unchecked((int)0x80190194), missing.ErrorCodeSpecific);
            Assert.False(job.Files.GetItem(0).IsInError());
            // A fresh broker for the same owner must list the job first, in the same state as the
            // first broker sees it.
            Assert.Equal(DownloadJobStateEnum.READY_FOR_READ, ((DownloadJobImpl)NewBroker(mOwner).Jobs.GetItem(0)).Status);

            broker.FinalizeJob(id);
            Assert.Equal(good, File.ReadAllBytes(Local("good.bin")));
        }

        [Fact]
        public void ANewBrokerLoadsItsOwnersJobsFromTheService() {
            byte[] data = mServer.Serve("a.bin", 50000);
            TransferBrokerImpl first = NewBroker(mOwner);
            string id = first.AddJob(NewJob(DownloadPriorityEnum.HIGH, "a.bin")).ID;
            // The first broker is deinitialized before others are made, so the second broker can
            // only know the job from the service.
            first.Deinitialize();

            // A broker for a different owner must not see the job at all.
            Assert.Null(NewBroker(mOwner + "-other").GetJobByID(id));
            TransferBrokerImpl second = NewBroker(mOwner);
            DownloadJobImpl loaded = Job(second, id);
            Assert.NotNull(loaded);
            Assert.Equal(DownloadPriorityEnum.HIGH, loaded.Priority);
            Assert.Equal(mOwner, loaded.Owner);
            Assert.Equal(Local("a.bin"), loaded.Files.GetItem(0).LocalName);

            second.ResumeJob(id);
            Waiting.Until(() => Job(second, id).Status == DownloadJobStateEnum.READY_FOR_READ, "READY_FOR_READ");
            second.FinalizeJob(id);
            Assert.Equal(data, File.ReadAllBytes(Local("a.bin")));
        }

        [Fact]
        public void ATimeoutForAJobMissingFromTheCacheKeepsTheCachedJobs() {
            HTTPDownloadManagerSpecific manager = new HTTPDownloadManagerSpecific(mDir, mOwner, null);
            mCleanup.Add(manager.DeInitialize);
            DownloadJobImpl job = NewJob(DownloadPriorityEnum.NORMAL, "a.bin");
            manager.AddJob(job);

            // An unknown id must throw DownloadException, and the job cached before the call must
            // still be the very same instance afterwards, so a failed lookup may not reset the
            // cache.
            Assert.Throws<DownloadException>(() => manager.UpdateJobTimeout("no-such-job", 60));
            Assert.Same(job, manager.GetJobByID(job.ID));
        }

        [Fact]
        public void PriorityChangesReachTheService() {
            TransferBrokerImpl broker = NewBroker(mOwner);
            DownloadJobImpl job = NewJob(DownloadPriorityEnum.LOW, "a.bin");
            string id = broker.AddJob(job).ID;
            // Checks both the object the test holds and a copy read by a fresh broker, so each
            // change must reach the service as well as the local job.
            Action<DownloadPriorityEnum> expect = priority => {
                Assert.Equal(priority, job.Priority);
                Assert.Equal(priority, Job(NewBroker(mOwner), id).Priority);
            };

            expect(DownloadPriorityEnum.LOW);
            broker.PromoteJobPriority(id);
            expect(DownloadPriorityEnum.NORMAL);
            broker.PromoteJobPriority(id);
            expect(DownloadPriorityEnum.HIGH);
            broker.DemoteJobPriority(id);
            expect(DownloadPriorityEnum.NORMAL);
            broker.DemoteJobPriority(id);
            expect(DownloadPriorityEnum.LOW);
            // Demoting at LOW leaves LOW, since the Promote/Demote steps LOW, NORMAL, HIGH stop at
            // the bottom; FOREGROUND is then set directly through AdjustJobPriority.
            broker.DemoteJobPriority(id);
            expect(DownloadPriorityEnum.LOW);
            broker.AdjustJobPriority(id, DownloadPriorityEnum.FOREGROUND);
            expect(DownloadPriorityEnum.FOREGROUND);
            broker.AdjustJobPriority(id, DownloadPriorityEnum.HIGH);
            expect(DownloadPriorityEnum.HIGH);
        }

        private TransferBrokerImpl NewBroker(string owner) {
            // Each broker gets the test directory, the owner as CustomerId and the file server's
            // base URL as ServiceUrl.
            InternalOIPConfiguration config = new InternalOIPConfiguration {
                PersistencePath = mDir, CustomerId = owner, ServiceUrl = mServer.BaseUrl
            };
            // Every broker made here, including those used only for reads, is deinitialized in
            // Dispose.
            TransferBrokerImpl broker = new TransferBrokerImpl(config, "broker");
            mCleanup.Add(broker.Deinitialize);
            return broker;
        }

        private DownloadJobImpl NewJob(DownloadPriorityEnum priority, params string[] names) {
            DownloadJobImpl job = new DownloadJobImpl();
            job.Priority = priority;
            job.DisplayName = "test job";
            foreach (string name in names) {
                // The URL is the server base plus the name, and the destination is out/name, so
                // one name maps to one served file and one local file.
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

    }
}
