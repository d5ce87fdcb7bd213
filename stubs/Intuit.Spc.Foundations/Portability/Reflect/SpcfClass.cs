// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability.Reflect
{
    /// <summary>Describes the class of an object.</summary>
    public class SpcfClass
    {
        private readonly string mFullName;

        internal SpcfClass(string fullName)
        {
            mFullName = fullName;
        }

        /// <summary>The full type name of o.</summary>
        public static string ClassNameForObject(object o)
        {
            return o.GetType().FullName;
        }

        public string FullName
        {
            get { return mFullName; }
        }
    }
}
