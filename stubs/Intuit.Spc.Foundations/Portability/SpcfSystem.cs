// Part of the stand-in for Intuit's Foundations library (not the real one).
using System.IO;

namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>System properties.</summary>
    public static class SpcfSystem
    {
        public static string FileSeparator
        {
            get { return Path.DirectorySeparatorChar.ToString(); }
        }
    }
}
