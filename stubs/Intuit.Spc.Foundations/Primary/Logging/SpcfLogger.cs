// Part of the stand-in for Intuit's Foundations library (not the real one).
using System;

namespace Intuit.Spc.Foundations.Primary.Logging
{
    /// <summary>Writes one line per call, "LEVEL name: message[ exception]", through System.Diagnostics.Trace.</summary>
    public class SpcfLogger
    {
        private readonly string mName;

        internal SpcfLogger(string name)
        {
            mName = name;
        }

        public void Trace(string msg) { Write("TRACE", msg, null); }
        public void Trace(string msg, Exception e) { Write("TRACE", msg, e); }
        public void Debug(string msg) { Write("DEBUG", msg, null); }
        public void Debug(string msg, Exception e) { Write("DEBUG", msg, e); }
        public void Info(string msg) { Write("INFO", msg, null); }
        public void Info(string msg, Exception e) { Write("INFO", msg, e); }
        public void Warn(string msg) { Write("WARN", msg, null); }
        public void Warn(string msg, Exception e) { Write("WARN", msg, e); }
        public void Warn(Exception e) { Write("WARN", e.ToString(), null); }
        public void Error(string msg) { Write("ERROR", msg, null); }
        public void Error(string msg, Exception e) { Write("ERROR", msg, e); }

        private void Write(string level, string msg, Exception e)
        {
            System.Diagnostics.Trace.WriteLine(level + " " + mName + ": " + msg + (e == null ? "" : " " + e));
        }
    }
}
