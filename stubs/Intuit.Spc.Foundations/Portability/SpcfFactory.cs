// Part of the stand-in for Intuit's Foundations library (not the real one).
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Foundations.Portability.Reflect;
using Intuit.Spc.Foundations.Portability.Util;

namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>Creates collections, calendars and class descriptions.</summary>
    public class SpcfFactory
    {
        private static readonly SpcfFactory sInstance = new SpcfFactory();

        private SpcfFactory()
        {
        }

        public static SpcfFactory Instance
        {
            get { return sInstance; }
        }

        public SpcfHashMap<K, V> CreateHashMap<K, V>()
        {
            return new SpcfHashMap<K, V>();
        }

        public SpcfArrayList<T> CreateArrayList<T>()
        {
            return new SpcfArrayList<T>();
        }

        /// <summary>A calendar set to now.</summary>
        public SpcfCalendar CreateCalendar()
        {
            return new SpcfCalendar();
        }

        public SpcfClass CreateClassFromInstance(object o)
        {
            return new SpcfClass(o.GetType().FullName);
        }
    }
}
