/*
 * Runs a loopback HTTP server for download tests, serving byte arrays registered with Serve. The
 * constructor picks a free port, starts the listener and an accept thread. Each request is
 * answered on its own thread: it looks the path up in the shared file table, records any Range
 * header, and streams the bytes in CHUNK-sized writes, pausing before each write when the path is
 * the one set by SetSlow. Locks guard the file and range tables, because tests use them while
 * answer threads run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Backend.Tests {
    /// <summary>
    /// A loopback HTTP server for the download tests: serves byte arrays by path, answers "Range: bytes=N-" with
    /// 206 and Content-Range, unknown paths with 404, records the Range headers it gets, and can serve one path slowly.
    /// </summary>
    public sealed class HttpFileServer : IDisposable {
        private const int CHUNK = 4096;
        private readonly HttpListener mListener = new HttpListener();
        private readonly Dictionary<string, byte[]> mFiles = new Dictionary<string, byte[]>();
        private readonly List<string> mRanges = new List<string>();
        private volatile string mSlowPath;
        private volatile int mDelayMs;

        public HttpFileServer() {
            // Binding to port 0 lets the system choose a free port, which is read back and
            // released so HttpListener can use it, since its prefix needs an explicit port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            mListener.Prefixes.Add(BaseUrl);
            mListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; private set; }

        /// <summary>Every Range header received, in order.</summary>
        public string[] RangeHeaders {
            get { lock (mRanges) return mRanges.ToArray(); }
        }

        /// <summary>Serves size random bytes at path and returns them.</summary>
        public byte[] Serve(string path, int size) {
            byte[] data = new byte[size];
            // Seeding with the path's hash makes the same path and size give the same bytes within
            // one process; a second call for a path replaces its data.
            new Random(path.GetHashCode()).NextBytes(data);
            lock (mFiles) mFiles[path] = data;
            return data;
        }

        /// <summary>Serves path in pieces of CHUNK bytes, waiting delayMs before each.</summary>
        public void SetSlow(string path, int delayMs) {
            // The delay is written before the volatile path, so an answer thread that reads the
            // new path also sees its delay; only one path is slow at a time.
            mDelayMs = delayMs;
            mSlowPath = path;
        }

        public void Dispose() {
            mListener.Close();
        }

        private void Listen() {
            while (true) {
                HttpListenerContext context;
                try {
                    // GetContext blocks until a request arrives and throws once Dispose has closed
                    // the listener, which ends this thread.
                    context = mListener.GetContext();
                } catch (Exception) {
                    return; // closed
                }
                // A thread per request keeps a slow download from holding up the others.
                new Thread(() => Answer(context)) { IsBackground = true }.Start();
            }
        }

        private void Answer(HttpListenerContext context) {
            HttpListenerResponse response = context.Response;
            try {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                string range = context.Request.Headers["Range"];
                if (range != null) {
                    // The header is recorded before the lookup, so requests for unknown paths
                    // still appear in RangeHeaders.
                    lock (mRanges) mRanges.Add(range);
                }
                byte[] data;
                lock (mFiles) mFiles.TryGetValue(path, out data);
                if (data == null) {
                    response.StatusCode = 404;
                    return;
                }
                int start = 0;
                // Only the open-ended form is honoured: "bytes=4096-" gives start 4096, while
                // "bytes=0-99" does not end with '-' and is served whole with the default 200.
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-")) {
                    start = int.Parse(range.Substring(6, range.Length - 7));
                    if (start >= data.Length) {
                        response.StatusCode = 416;
                        response.AddHeader("Content-Range", "bytes */" + data.Length);
                        return;
                    }
                    response.StatusCode = 206;
                    // For 10000 bytes from 4096 this sends "bytes 4096-9999/10000", then a length
                    // of 5904 written as 4096 and 1808 bytes.
                    response.AddHeader("Content-Range", "bytes " + start + "-" + (data.Length - 1) + "/" + data.Length);
                }
                response.ContentLength64 = data.Length - start;
                bool slow = path == mSlowPath;
                for (int at = start; at < data.Length; at += CHUNK) {
                    if (slow) Thread.Sleep(mDelayMs);
                    response.OutputStream.Write(data, at, Math.Min(CHUNK, data.Length - at));
                }
            } catch (Exception) {
                // the client went away
            } finally {
                // Closing is guarded on its own, since the response may already be unusable after
                // the client left.
                try {
                    response.Close();
                } catch (Exception) {
                }
            }
        }
    }
}
