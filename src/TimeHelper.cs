/*
 * Formatting helpers for the current date and time, durations in seconds, and seconds-since-1970
 * stamps measured from a local-time epoch.
 */
using System;
using System.Windows.Controls;

namespace seldanix
{
    public class TimeHelper
    {
        private static string detailTime()
        {
            return DateTime.Now.ToShortTimeString();
        }

        public static string detailDate()
        {
            return DateTime.Now.ToShortDateString();
        }

        public static string toHourMinuteSecond(int seconds)
        {
            TimeSpan ts = new TimeSpan(0, 0, seconds);
            // Negative input gives negative components, hence the placeholder. Example: 3725 gives
            // "1:02:05"; 90000 gives "25:00:00" because hours come from TotalHours.
            if (ts.Hours < 0 || ts.Minutes < 0 || ts.Seconds < 0)
            {
                return "--:--:--";
            };
            return String.Format("{0}:{1:00}:{2:00}",
                                 (int)ts.TotalHours,
                                 ts.Minutes,
                                 ts.Seconds);
        }

        public static string toTime(string timeStamp)
        {
            // The epoch is shifted to local time, so stamps are read and produced in the local
            // zone.
            DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            DateTime dt = dt1970.AddSeconds(Double.Parse(timeStamp));
            return String.Format("{0:d}", dt);
        }

        public static string timeStamp()
        {
            DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan ts = DateTime.Now.Subtract(dt1970);
            string time = ts.Ticks.ToString();
            // Ticks are 100 ns units, so cutting the last seven digits gives whole seconds,
            // truncated; fewer than seven digits makes Substring throw.
            return time.Substring(0, time.Length - 7);
        }

        public static string nowTimeStamp()
        {
            DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan ts = DateTime.Now.Subtract(dt1970);
            // Unlike timeStamp, keeps the fractional seconds.
            return ts.TotalSeconds.ToString();
        }

        // 格式换成几小时几分钟
        public static string toHoursMinite(Double seconds)
        {
            // Example: 5400 seconds gives "1小时30分钟".
            TimeSpan ts = System.TimeSpan.FromSeconds(seconds);
            return string.Format("{0}小时{1:00}分钟",
                        (int)ts.TotalHours,
                        ts.Minutes);
        }
    }
}
