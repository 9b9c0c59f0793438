using Jayrock.Json;

namespace seldanix
{
    /// <summary>
    /// One item of a game's news.
    /// </summary>
    public class News
    {
        public News(JsonObject jobject)
        {
        }
    }
}
