// Stand-in for the store's login, the avatar host, the client-update host and the endpoints that
// keep what a client uploads after login (error log, user actions, computer info), written for
// this project as part of the StoreServer.
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    public partial class Server
    {
        /// <summary>
        /// Form fields name and password; a match opens a session and answers the user with the
        /// avatar addresses made absolute on the host that the client called.
        /// </summary>
        [Route("POST", "/api/login")]
        void login(Call call)
        {
            NameValueCollection form = call.Form;
            JObject user = FindUser(form["name"]);
            if (user == null || (string)user["password"] != form["password"])
            {
                throw new HttpError(401, "用户名或密码错误");
            }
            OpenSession(call, user);
            string host = call.Request.Url.GetLeftPart(System.UriPartial.Authority);
            JObject avatar = new JObject();
            foreach (var size in (JObject)user["avatar"])
            {
                avatar[size.Key] = host + (string)size.Value;
            }
            SendJson(call, new JObject
            {
                { "id", user["id"] }, { "name", user["name"] }, { "email", user["email"] },
                { "nickname", user["nickname"] }, { "gender", user["gender"] }, { "avatar", avatar }
            });
        }

        [Route("GET", "/avatars/{file}")]
        void avatarImage(Call call)
        {
            SendFile(call, DataFile("avatars", Path.GetFileName(call.Args["file"])), "image/png");
        }

        /// <summary>
        /// The latest client: {"version": "x.y.z", "url": "/client/FILE"} from data/client.json.
        /// </summary>
        [Route("GET", "/api/client/version")]
        void clientVersion(Call call)
        {
            SendJson(call, Table("client"));
        }

        [Route("GET", "/client/{file}")]
        void clientPackage(Call call)
        {
            SendFile(call, DataFile("client", Path.GetFileName(call.Args["file"])));
        }

        [Route("POST", "/api/logs/error")]
        void errorLog(Call call)
        {
            keepUpload(call, "errorLog.txt");
        }

        [Route("POST", "/api/logs/actions")]
        void userActionLog(Call call)
        {
            keepUpload(call, "userActions.txt");
        }

        [Route("POST", "/api/client/info")]
        void clientInfo(Call call)
        {
            keepUpload(call, "computer.json");
        }

        /// <summary>
        /// Appends the body to the session user's file in the state folder's uploads\USER.
        /// </summary>
        private void keepUpload(Call call, string fileName)
        {
            JObject user = RequireUser(call);
            lock (locker)
            {
                File.AppendAllText(Path.Combine(StateDir("uploads", (string)user["name"]), fileName), call.Text + "\n", Encoding.UTF8);
            }
            SendJson(call, new JObject { { "ok", true } });
        }
    }
}
