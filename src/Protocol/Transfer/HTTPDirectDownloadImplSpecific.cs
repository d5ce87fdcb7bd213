/*
 * Downloads the files of queued jobs over HTTP on one background thread, writing each to its
 * temporary name. StartThread claims the runThread slot with Interlocked.CompareExchange, so a
 * call while a worker is set starts nothing, and Run keeps handing the head of the active list to
 * ProcessDownloadJob. A partly received file is resumed with an HTTP Range request and appended
 * to; any other is fetched whole and recreated. Transfers stop between 32 KB chunks when
 * DeInitialize sets the interrupt flag or the job leaves the head of the active list.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using Intuit.Spc.Oip.Messaging.Client.Core.Persistence;
using Intuit.Spc.Oip.Messaging.Client.Core.Transfer;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Transfer;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Transfer
{
    public class HTTPDirectDownloadImplSpecific : AbstractHTTPDownloadImpl
    {
        private static SpcfLogger sLogger = SpcfLogManager.GetLogger(typeof(HTTPDirectDownloadImplSpecific));
        private Thread runThread;
        /// <summary>
        /// Set by DeInitialize and checked between files and chunks; nothing in this class clears
        /// it, so a later Run exits at once.
        /// </summary>
        private bool mThreadInterrupted;
        private bool mPersistIntermediateJobState;

        /*
         * constructs
         */
        public HTTPDirectDownloadImplSpecific()
        {
            mActiveJobs = SpcfFactory.Instance.CreateArrayList<DownloadJobImpl>();
            mSuspendedJobs = SpcfFactory.Instance.CreateArrayList<DownloadJobImpl>();
        }

        public HTTPDirectDownloadImplSpecific(PersistenceManager pMan) : this()
        {
            mPersistManager = pMan;
        }

        /*
         * IDownloadJobManager Methods
         */

        public override void DeInitialize()
        {
            // The flag stops a worker that is reading between chunks, and Interrupt wakes one
            // blocked in Thread.Sleep with ThreadInterruptedException.
            mThreadInterrupted = true;
            if (runThread != null)
            {
                runThread.Interrupt();
            }
        }

        public override void Run()
        {
            DownloadJobImpl currentJob = null;
            try
            {
                // The outer loop keeps the thread alive while only suspended jobs exist, polling
                // once per THREAD_SLEEP_IN_MILLIS (1 second) for a job that ResumeJob makes
                // active.
                while (!mThreadInterrupted && (mActiveJobs.Size > 0 || mSuspendedJobs.Size > 0))
                {
                    while (!mThreadInterrupted && mActiveJobs.Size > 0)
                    {
                        // The head job stays in place until ProcessDownloadJob moves it out on
                        // completion, or another thread suspends or cancels it; otherwise it is
                        // processed again on the next pass.
                        currentJob = mActiveJobs.GetItem(0);
                        ProcessDownloadJob(currentJob);
                    }
                    Thread.Sleep(THREAD_SLEEP_IN_MILLIS);

                }
            }
            catch (ThreadInterruptedException)
            {
                sLogger.Debug("HTTPDirectDownloadImpl thread interrupted. Terminating as expected.");
                runThread = null;
                return;
            }
            Interlocked.Exchange(ref runThread, null);
            // a job added after the lists were found empty saw this thread still set
            if (!mThreadInterrupted && (mActiveJobs.Size > 0 || mSuspendedJobs.Size > 0))
            {
                StartThread();
            }
        }

        public void ProcessDownloadJob(DownloadJobImpl currentJob)
        {
            BinaryReader reader = null;
            BinaryWriter writer = null;
            // The proxy is worked out once per job and reused for all of its files.
            WebProxy proxy = ExtractProxyInfo(currentJob);
            for (int i = 0; i < currentJob.Files.Size; i++)
            {
                if (mThreadInterrupted)
                {
                    sLogger.Debug("thread interrupted while processing file ");
                    break;
                }

                DownloadFileImpl downFile = currentJob.Files.GetItem(i);
                if (downFile.BytesTransferred == downFile.BytesTotal)
                {
                    continue; // already transferred before a suspend
                }
                // Stops after the current file if the job was suspended, cancelled or otherwise
                // moved from the head of the active list.
                if (mActiveJobs.Size == 0 || currentJob != mActiveJobs.GetItem(0))
                {
                    sLogger.Debug("job being downlaoded is not longer the current job");
                    break;
                }

                try
                {
                    // A nonzero count means an earlier pass stopped mid-file, so only the
                    // remaining bytes are requested.
                    if (downFile.BytesTransferred != 0)
                    {
                        reader = GetRangeReader(downFile, proxy, downFile.BytesTransferred);
                    }
                    else
                    {
                        reader = GetFullFileReader(downFile, proxy);
                    }
                    // The create flag is read after the reader is made because GetRangeReader may
                    // reset BytesTransferred to 0, and then the temporary file must be truncated
                    // instead of appended to. Example: 1000 bytes held, range refused, count
                    // becomes 0, file recreated.
                    writer = GetWriter(downFile.TemporaryName, downFile.BytesTransferred == 0);
                    ReadFile(reader, writer, currentJob, downFile);
                }
                catch (FileNotFoundException)
                {
                    // Errors are recorded on the file rather than thrown, so the loop goes on with
                    // the next file.
                    downFile.SetError(((int)DownloadFileErrorEnum.FILE_NOT_FOUND), "File not found.");
                }
                catch (IOException)
                {
                    //Technically this should not ever occur
                    downFile.SetError(((int)DownloadFileErrorEnum.SYSTEM_ERROR), "Error reading/writing file data.");
                }
                catch (WebException)
                {
                    //Occurs when an invalid proxy is provided, or if there's no response from proxy
                    downFile.SetError(((int)DownloadFileErrorEnum.SYSTEM_ERROR), "Invalid proxy server, or no response from proxy server.");
                }
                catch (Exception e)
                {
                    sLogger.Error("Unable to transfer file " + downFile.RemoteName + ". " + e.Message, e);
                    downFile.SetError(((int)DownloadFileErrorEnum.SYSTEM_ERROR), "An unknown error occurred while attempting to read/write file data.");
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            // Moving the finished job to the suspended list takes it off the head, which lets
            // Run's inner loop reach the next active job.
            if (currentJob.IsFileTransferCompleted())
            {
                currentJob.Status = DownloadJobStateEnum.COMPLETED;
                SuspendJob(currentJob.ID);
            }
        }

        /*
         * IDownloadJobManagerMethods extensions
         */

        public override void AddJob(DownloadJobImpl job)
        {
            // The base class leaves the job suspended, so the started worker polls until ResumeJob
            // activates it.
            base.AddJob(job);
            StartThread();
        }

        /*
         * Utility methods
         */
        protected override void StartThread()
        {
            // A new thread is built every call but started only if it wins the empty runThread
            // slot; otherwise it is dropped unstarted.
            Thread thread = new Thread(Run);
            if (Interlocked.CompareExchange(ref runThread, thread, null) == null)
            {
                thread.Start();
            }
        }

        [Obsolete("Use GetRangeReader or GetAllReader instead (6/26/2007)", true)]
        private BinaryReader GetReader(DownloadFileImpl downloadFile, WebProxy proxy)
        {
            BinaryReader result;
            WebRequest fileRequest = WebRequest.Create(downloadFile.RemoteName);
            if (proxy != null)
            {
                fileRequest.Proxy = proxy;
            }
            WebResponse response = fileRequest.GetResponse();
            downloadFile.BytesTotal = response.ContentLength;
            result = new BinaryReader(response.GetResponseStream());
            return result;
        }

        private BinaryReader GetFullFileReader(DownloadFileImpl downloadFile, WebProxy proxy)
        {
            BinaryReader result;
            WebRequest fileRequest = WebRequest.Create(downloadFile.RemoteName);
            if (proxy != null)
            {
                fileRequest.Proxy = proxy;
            }
            WebResponse response = fileRequest.GetResponse();
            // BytesTotal comes from the Content-Length; HttpWebResponse reports -1 when the header
            // is absent, and ReadFile corrects the total at end of stream.
            downloadFile.BytesTotal = response.ContentLength;
            result = new BinaryReader(response.GetResponseStream());
            return result;
        }

        private BinaryReader GetRangeReader(DownloadFileImpl downloadFile, WebProxy proxy, long startAtByteIndex)
        {
            HttpWebRequest fileRequest = (HttpWebRequest)WebRequest.Create(downloadFile.RemoteName);
            if (proxy != null)
            {
                fileRequest.Proxy = proxy;
            }
            // Requests bytes from startAtByteIndex to the end, sent as a Range header of the form
            // bytes=N-.
            fileRequest.AddRange(startAtByteIndex);

            HttpWebResponse response = (HttpWebResponse)fileRequest.GetResponse();
            string contentRangeHdr = response.Headers.Get("Content-Range");
            if (contentRangeHdr != null)
            {
                sLogger.Debug("Received range response: " + contentRangeHdr);
                downloadFile.Utc_setMostRecentHttpHeaderValue(contentRangeHdr);
                // Accepts the response when the start index appears anywhere in the header text;
                // for a start of 1000, the header bytes 1000-4999/5000 passes.
                if (contentRangeHdr.Contains("" + startAtByteIndex))
                {
                    BinaryReader result = new BinaryReader(response.GetResponseStream());
                    return result;
                }
                sLogger.Debug("Content-Range header does not contain expected range start " + startAtByteIndex);
            }
            else
            {
                sLogger.Debug("Content-Range header not set on response.");
            }
            //If we're here, either content range is not there, or doesn't match expectation.
            sLogger.Info("Unable to download Range for file " + downloadFile.RemoteName + ". Getting full file instead.");
            // The unused range request is aborted and the transferred count reset to 0, so the
            // caller recreates the temporary file and progress restarts from the first byte.
            fileRequest.Abort();
            downloadFile.BytesTransferred = 0;
            return GetFullFileReader(downloadFile, proxy);
        }

        private BinaryWriter GetWriter(string fileName, bool createNew)
        {
            BinaryWriter result;

            // FileMode.Create truncates an existing file; FileMode.Append opens it at its end,
            // creating it if absent.
            if (createNew)
            {
                result = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
            }
            else
            {
                result = new BinaryWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write));
            }

            return result;
        }

        private void SkipBytes(BinaryReader reader, long bytesToSkip)
        {
            if (reader.BaseStream.CanSeek)
            {
                sLogger.Debug("stream supports seek - setting stream to position " + bytesToSkip);
                reader.BaseStream.Position = bytesToSkip;
                return;
            }
            else
            {
                sLogger.Debug("stream does not support seek - rereading stream to position " + bytesToSkip);
                int bytesRead = 0;
                int bytesTotal = 0;
                byte[] buf = new byte[MAX_BUFFER_SIZE];
                while (bytesTotal < bytesToSkip)
                {
                    bytesRead = reader.Read(buf, 0,
                                            (int)Math.Min(MAX_BUFFER_SIZE, bytesToSkip - bytesTotal));
                    bytesTotal += bytesRead;
                }
            }
        }

        private void ReadFile(BinaryReader reader, BinaryWriter writer, DownloadJobImpl job, DownloadFileImpl file)
        {
            // Reads chunks of up to MAX_BUFFER_SIZE until Read returns 0; each chunk is counted,
            // written and flushed before the next, so the file on disk keeps pace with
            // BytesTransferred.
            byte[] buffer = new byte[MAX_BUFFER_SIZE];
            int bytesRead = -1;
            while (bytesRead != 0)
            {
                if (mThreadInterrupted)
                {
                    sLogger.Debug("Thread interruption detected in ReadFile - exiting");
                    break;
                }
                if (mActiveJobs.Size == 0 || job != mActiveJobs.GetItem(0))
                {
                    sLogger.Debug("currentJob is not the active job in readFile: breaking out");
                    break;
                }
                // With intermediate persistence on, the stored job is deleted before the chunk and
                // stored again after it, so the stored record carries the byte count after each
                // chunk.
                if (mPersistIntermediateJobState)
                {
                    DeletePersistedJob(job.ID);
                }
                bytesRead = reader.Read(buffer, 0, MAX_BUFFER_SIZE);
                file.AddBytesTransferred(bytesRead);
                writer.Write(buffer, 0, bytesRead);
                writer.Flush();
                if (mPersistIntermediateJobState)
                {
                    PersistJob(job);
                }
            }
            // Only a natural end of stream fixes the total; an early exit keeps the partial count
            // for a later range resume. Example: resumed at 1000, then 4000 more bytes read, gives
            // BytesTotal 5000.
            if (bytesRead == 0)
            {
                file.BytesTotal = file.BytesTransferred;
            }
        }

        private WebProxy ExtractProxyInfo(DownloadJobImpl job)
        {
            // A job proxy is used only when its usage is OVERRIDE; the address is the text after
            // http= up to the next space, so http=host:8080 https=other:443 gives host:8080, and
            // at least one character must follow http=.
            if (job.Proxy != null && job.Proxy.Usage != null && job.Proxy.Usage.Equals("OVERRIDE"))
            {
                string proxyString = job.Proxy.ProxyList;
                if (proxyString != null)
                {
                    int httpIndex = proxyString.IndexOf("http=");
                    if (httpIndex >= 0 && proxyString.Length > httpIndex + 5)
                    {
                        proxyString = proxyString.Substring(httpIndex + 5);
                        if (proxyString.IndexOf(" ") != -1)
                        {
                            proxyString = proxyString.Substring(0, proxyString.IndexOf(" "));
                        }
                        return new WebProxy(proxyString);
                    }
                }
            }
            // Null leaves the request's proxy untouched, so the framework default applies.
            return null;
        }
    }
}
