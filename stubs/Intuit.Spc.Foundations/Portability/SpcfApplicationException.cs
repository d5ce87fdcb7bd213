// Part of the stand-in for Intuit's Foundations library (not the real one).
using System;
using System.Runtime.Serialization;

namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>General application failure.</summary>
    [Serializable]
    public class SpcfApplicationException : Exception
    {
        public SpcfApplicationException()
        {
        }

        public SpcfApplicationException(string message) : base(message)
        {
        }

        public SpcfApplicationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SpcfApplicationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
