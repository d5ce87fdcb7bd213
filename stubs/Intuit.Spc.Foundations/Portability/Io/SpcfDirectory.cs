// Part of the stand-in for Intuit's Foundations library (not the real one).
using System.IO;

namespace Intuit.Spc.Foundations.Portability.Io
{
    /// <summary>Directory operations.</summary>
    public static class SpcfDirectory
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
