/*
 * Records a game ID together with the moment the object is built, as whole seconds since the Unix
 * epoch.
 */
using System;
using Jayrock.Json;
using System.Security.Cryptography;
namespace seldanix
{
    [Serializable()]
    public class GamePlaystamp
    {
        public string m_GameID;  // game id
        public string m_timeStamp;  //play time stamp 
        public GamePlaystamp(string _GameID)
        {
            m_GameID = _GameID;
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            DateTime dtEnd = DateTime.Parse(DateTime.Now.ToString());
            TimeSpan toNow = dtEnd.Subtract(dtStart);
            string ticks = toNow.Ticks.ToString();
            // Ticks are 100-nanosecond units, so dropping the last seven digits divides by ten
            // million and truncates to whole seconds.
            m_timeStamp = ticks.Substring(0, ticks.Length - 7);
        }
    }
}
