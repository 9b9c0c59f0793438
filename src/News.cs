using Jayrock.Json;

namespace seldanix
{
    /// <summary>
    /// One item of a game's news: {id, gameId, title, summary, date (unix seconds), link (a page
    /// of mainPageUrl)}.
    /// </summary>
    public class News
    {
        public string title { get; set; }
        public string summary { get; set; }
        public string date { get; set; }
        public string link { get; set; }

        public News(JsonObject jobject)
        {
            title = jobject["title"].ToString();
            summary = jobject["summary"].ToString();
            date = TimeHelper.toTime(jobject["date"].ToString());
            link = Properties.Settings.Default.mainPageUrl + jobject["link"].ToString();
        }
    }
}
