// Stand-in store server, game library part: owned games, each game's ini and plug-in, play
// times, achievements, news, DLCs, serials and serial registration, and the images they name.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    public partial class Server
    {
        private static readonly string[] OwnKinds = { "user_game", "user_game_serial", "dlcs" };

        private JObject FindGame(string gameId)
        {
            return Table("games")["games"].Children<JObject>().FirstOrDefault(g => (string)g["gameId"] == gameId);
        }

        /// <summary>
        /// The user's entry of data/library.json: ids under user_game, user_game_serial and dlcs.
        /// </summary>
        private JObject Library(JObject user)
        {
            JObject library = Table("library");
            string name = (string)user["name"];
            if (library[name] == null)
            {
                library[name] = new JObject { { "user_game", new JArray() }, { "user_game_serial", new JArray() }, { "dlcs", new JArray() } };
            }
            return (JObject)library[name];
        }

        private bool Owns(JObject user, string gameId)
        {
            JObject library = Library(user);
            return OwnKinds.Any(kind => library[kind].Values<string>().Contains(gameId));
        }

        /// <summary>
        /// {games: [{user_game | user_game_serial: game}], all_patch_vers: {id: [{patch_ver}]}};
        /// owned DLCs come as user_game. patchVer is a game's latest patch version.
        /// </summary>
        [Route("GET", "/api/games")]
        void games(Call call)
        {
            JObject library = Library(RequireUser(call));
            JArray games = new JArray();
            JObject vers = new JObject();
            foreach (string kind in OwnKinds)
            {
                foreach (string id in library[kind].Values<string>())
                {
                    JObject game = (JObject)FindGame(id).DeepClone();
                    JArray patchVers = (JArray)game["patchVers"];
                    if (patchVers.Count > 0)
                    {
                        game["patchVer"] = patchVers.Max(v => (int)v);
                    }
                    vers[id] = new JArray(patchVers.Select(v => new JObject { { "patch_ver", v } }));
                    games.Add(new JObject { { kind == "dlcs" ? "user_game" : kind, game } });
                }
            }
            SendJson(call, new JObject { { "games", games }, { "all_patch_vers", vers } });
        }

        [Route("GET", "/api/games/{id}/ini")]
        void gameIni(Call call)
        {
            SendFile(call, DataFile("ini", call.Args["id"] + ".ini"), "text/plain; charset=utf-8");
        }

        /// <summary>
        /// One plug-in build (stubs/GameShell, beside the server) reads each game's ini.
        /// </summary>
        [Route("GET", "/api/games/{id}/shell")]
        void gameShell(Call call)
        {
            if (!File.Exists(DataFile("ini", call.Args["id"] + ".ini")))
            {
                throw new HttpError(404, "该游戏没有插件");
            }
            SendFile(call, typeof(GameShellDll.GameShell).Assembly.Location);
        }

        /// <summary>
        /// By community id, from data/playtimes.json; "-1" as the last run of a game never run.
        /// </summary>
        [Route("GET", "/api/games/{id}/time")]
        void gameTime(Call call)
        {
            JToken time = Table("playtimes")[(string)RequireUser(call)["name"]]?[call.Args["id"]];
            SendJson(call, time ?? new JObject { { "last_run_time", "-1" }, { "week_total_time", 0 }, { "total_time", 0 } });
        }

        /// <summary>
        /// All achievements of a game, with ext_id: the user's account on the game's platform.
        /// </summary>
        [Route("GET", "/api/games/{id}/achievements")]
        void achievements(Call call)
        {
            JObject user = RequireUser(call);
            JObject game = (JObject)Table("achievements")["games"][call.Args["id"]];
            JObject reply = game == null ? new JObject { { "achievements", new JArray() } } : (JObject)game.DeepClone();
            string extId = BoundId(user, (string)reply["ext_platform"]);
            if (extId != null)
            {
                reply["ext_id"] = extId;
            }
            SendJson(call, reply);
        }

        private JToken Player(JObject user)
        {
            return Table("achievements")["players"][(string)user["name"]];
        }

        private string BoundId(JObject user, string platform)
        {
            return platform == null ? null : (string)Player(user)?["ext_id"]?[platform];
        }

        /// <summary>
        /// {ext_id: bound id or null, achievements: [{game_id, achievement_name, created_at}]}.
        /// </summary>
        [Route("GET", "/api/games/{id}/player_achievements")]
        void playerAchievements(Call call)
        {
            JObject user = RequireUser(call);
            string id = call.Args["id"];
            JToken unlocked = Player(user)?["unlocked"] ?? new JArray();
            SendJson(call, new JObject
            {
                { "ext_id", BoundId(user, (string)Table("achievements")["games"][id]?["ext_platform"]) },
                { "achievements", new JArray(unlocked.Where(a => (string)a["game_id"] == id)) }
            });
        }

        [Route("GET", "/api/games/{id}/news")]
        void news(Call call)
        {
            SendJson(call, new JObject { { "game_news", new JArray(Table("news")["news"].Where(n => (string)n["gameId"] == call.Args["id"])) } });
        }

        /// <summary>
        /// The DLCs of a base game, their store page (link) and image (iconImage) made absolute on the
        /// host that the client called: the client navigates to and downloads them as they are.
        /// </summary>
        [Route("GET", "/api/games/{id}/dlcs")]
        void dlcs(Call call)
        {
            string host = call.Request.Url.GetLeftPart(System.UriPartial.Authority);
            JArray dlcs = new JArray(Table("games")["games"].Where(g => (string)g["gameParent"] == call.Args["id"]).Select(g => g.DeepClone()));
            foreach (JToken dlc in dlcs.SelectMany(g => new[] { g["link"], g["iconImage"] }).Where(v => v != null && ((string)v).StartsWith("/")))
            {
                ((JValue)dlc).Value = host + (string)dlc;
            }
            SendJson(call, new JObject { { "dlcs", dlcs } });
        }

        /// <summary>
        /// The serials that the user registered for the game.
        /// </summary>
        [Route("GET", "/api/games/{id}/serials")]
        void serials(Call call)
        {
            string name = (string)RequireUser(call)["name"];
            SendJson(call, new JObject { { "serials", new JArray(Table("serials")["serials"]
                .Where(s => (string)s["user"] == name && (string)s["gameId"] == call.Args["id"])
                .Select(s => new JObject { { "type_desc", s["type_desc"] }, { "serial_number", s["serial_number"] } })) } });
        }

        /// <summary>
        /// Form "serial": an unused serial of data/serials.json becomes the user's and puts its
        /// game into the library as user_game_serial.
        /// </summary>
        [Route("POST", "/api/serials/register")]
        void registerSerial(Call call)
        {
            JObject user = RequireUser(call);
            string number = (call.Form["serial"] ?? "").Trim();
            JObject serial = Table("serials")["serials"].Children<JObject>()
                .FirstOrDefault(s => string.Equals((string)s["serial_number"], number, System.StringComparison.OrdinalIgnoreCase));
            if (serial == null)
            {
                throw new HttpError(400, "序列号无效，请检查后重新输入");
            }
            if ((string)serial["user"] != null)
            {
                throw new HttpError(400, "该序列号已被使用");
            }
            serial["user"] = user["name"];
            string gameId = (string)serial["gameId"];
            if (!Owns(user, gameId))
            {
                ((JArray)Library(user)["user_game_serial"]).Add(gameId);
            }
            SaveTable("serials");
            SaveTable("library");
            SendJson(call, new JObject { { "message", "注册成功！" + (string)FindGame(gameId)["gameName"] + " 已加入您的游戏库" } });
        }

        [Route("GET", "/images/{rest}")]
        void images(Call call)
        {
            SendFile(call, DataFile("images", call.Args["rest"]), "image/png");
        }

        /// <summary>
        /// The site's public:// files (product images, manuals).
        /// </summary>
        [Route("GET", "/sites/default/files/{rest}")]
        void publicFiles(Call call)
        {
            string path = DataFile("files", call.Args["rest"]);
            SendFile(call, path, path.EndsWith(".html") ? "text/html; charset=utf-8" : "image/png");
        }
    }
}
