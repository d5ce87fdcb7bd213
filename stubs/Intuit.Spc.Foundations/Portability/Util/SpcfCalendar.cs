// Part of the stand-in for Intuit's Foundations library (not the real one).
using System;
using System.Globalization;

namespace Intuit.Spc.Foundations.Portability.Util
{
    /// <summary>A mutable point in time, held and read as UTC.</summary>
    [Serializable]
    public class SpcfCalendar
    {
        private DateTime mTime;

        /// <summary>A calendar set to now.</summary>
        public SpcfCalendar()
        {
            mTime = DateTime.UtcNow;
        }

        public static SpcfCalendar Now
        {
            get { return new SpcfCalendar(); }
        }

        /// <summary>Sets the time; month is 1 to 12.</summary>
        public void SetValues(int year, int month, int day, int hour, int minute, int second, int millis)
        {
            mTime = new DateTime(year, month, day, hour, minute, second, millis, DateTimeKind.Utc);
        }

        public int Year { get { return mTime.Year; } }
        public int Month { get { return mTime.Month; } }
        public int Day { get { return mTime.Day; } }
        public int Hour { get { return mTime.Hour; } }
        public int Minute { get { return mTime.Minute; } }
        public int Second { get { return mTime.Second; } }

        /// <summary>Moves this calendar by s seconds.</summary>
        public void AddSeconds(int s)
        {
            mTime = mTime.AddSeconds(s);
        }

        public bool Before(SpcfCalendar other)
        {
            return mTime < other.mTime;
        }

        public override string ToString()
        {
            return mTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
