/*
 * Holds three display strings for play-time statistics. They are either empty, or filled from a
 * JSON object whose last_run_time, week_total_time and total_time fields are formatted through
 * TimeHelper.
 */
using seldanix.Service;
using System;
using Jayrock.Json;
using seldanix;

namespace seldanix
{
    public class GameTime
    {
        public GameTime()
        {
            this.lastRunTime = "";
            this.weekTotalTime = "";
            this.totalTime = "";
        }

        public GameTime(JsonObject jobject)
        {
            // A last_run_time of "-1" means there is no recorded run, so a fixed placeholder text
            // is stored instead of a formatted time.
            if(jobject["last_run_time"].ToString() == "-1")
            {
                this.lastRunTime = "无";
            }
            else
            {
                this.lastRunTime = TimeHelper.toTime(jobject["last_run_time"].ToString());
            }
            // Double.Parse throws on non-numeric text, so a bad field makes construction fail
            // instead of falling back to a default.
            this.weekTotalTime = TimeHelper.toHoursMinite(Double.Parse(jobject["week_total_time"].ToString()));
            this.totalTime = TimeHelper.toHoursMinite(Double.Parse(jobject["total_time"].ToString()));
        }

        public string lastRunTime
        { get; set; }

        public string weekTotalTime
        { get; set; }

        public string totalTime
        { get; set; }
    }
}
