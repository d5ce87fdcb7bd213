// Part of the stand-in for Intuit's Foundations library (not the real one).
using System;

namespace Intuit.Spc.Foundations.Primary.Logging
{
    /// <summary>Hands out loggers named after a type.</summary>
    public static class SpcfLogManager
    {
        public static SpcfLogger GetLogger(Type type)
        {
            return new SpcfLogger(type.FullName);
        }
    }
}
