// Part of the stand-in for Intuit's Foundations library (not the real one).
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Foundations.Portability.Threading
{
    /// <summary>Thrown when a sleeping SpcfThread is interrupted.</summary>
    [Serializable]
    public class SpcfThreadInterruptedException : Exception
    {
        public SpcfThreadInterruptedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SpcfThreadInterruptedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
