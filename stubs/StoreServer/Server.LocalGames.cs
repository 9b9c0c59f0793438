// Stand-in for the store's local-game services, written for this project: the catalogue
// increment (gamelist_inc.json) and the community groups of the games a user has on disk.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    public partial class Server
    {
        /// <summary>
        /// The catalogue entries added or changed since the client's base gamelist.json.
        /// </summary>
        [Route("GET", "/gamelist_inc.json")]
        void gameListIncrement(Call call)
        {
            SendFile(call, DataFile("gamelist_inc.json"), "application/json; charset=utf-8");
        }

        /// <summary>
        /// Form "ids": comma-separated catalogue ids; the session user joins their community
        /// groups (kept in the local_games table under the user's name).
        /// </summary>
        [Route("POST", "/api/local_games")]
        void associateCommunityGroups(Call call)
        {
            string name = (string)RequireUser(call)["name"];
            string[] ids = (call.Form["ids"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            lock (locker)
            {
                JObject table = Table("local_games");
                JArray groups = table[name] as JArray ?? new JArray();
                foreach (string id in ids.Where(id => !groups.Any(g => (string)g == id)))
                {
                    groups.Add(id);
                }
                table[name] = groups;
                SaveTable("local_games");
            }
            SendJson(call, new JObject { { "success", true } });
        }
    }
}
