// Part of the stand-in for Intuit's Foundations library (not the real one).
using System.IO;

namespace Intuit.Spc.Foundations.Portability.Io
{
    /// <summary>A file path.</summary>
    public class SpcfFile
    {
        private readonly string mPath;

        private SpcfFile(string path)
        {
            mPath = path;
        }

        public static SpcfFile CreateInstance(string path)
        {
            return new SpcfFile(path);
        }

        public string ParentPath
        {
            get { return Path.GetDirectoryName(mPath); }
        }
    }
}
