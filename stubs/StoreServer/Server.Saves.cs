// Stand-in for the cloud-storage upload host (the block protocol of stubs/Qiniu) and for the
// community site's save-file records, written for this project. Uploads are kept under the state
// folder's storage\<bucket>; the records go to the "saves" table.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    public partial class Server
    {
        #region upload host

        /// <summary>
        /// The bucket that the call's upload token names. The token is
        /// ACCESS_KEY:sign:base64url({"scope":bucket,"deadline":unix seconds}); another form, or a
        /// deadline that has passed, is refused.
        /// </summary>
        private string UploadBucket(Call call)
        {
            string auth = call.Request.Headers["Authorization"] ?? "";
            string[] parts = auth.StartsWith("UpToken ") ? auth.Substring(8).Split(':') : new string[0];
            JObject policy = null;
            try
            {
                if (parts.Length == 3)
                {
                    policy = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(parts[2].Replace('-', '+').Replace('_', '/'))));
                }
            }
            catch (Exception)
            {
                policy = null;
            }
            if (policy == null || policy["scope"] == null || policy["deadline"] == null)
            {
                throw new HttpError(401, "上传凭证无效");
            }
            if ((long)policy["deadline"] < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                throw new HttpError(401, "上传凭证已过期");
            }
            return StoredName((string)policy["scope"]);
        }

        /// <summary>
        /// A bucket or key used as a file name: one plain name, no folder parts.
        /// </summary>
        private static string StoredName(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\', ':', '\0' }) >= 0)
            {
                throw new HttpError(400, "名称无效：" + name);
            }
            return name;
        }

        private string UploadTemp(Call call, out string bucket)
        {
            bucket = UploadBucket(call);
            return Path.Combine(StateDir("uploads", bucket), StoredName(call.Args["key"]));
        }

        /// <summary>
        /// One block, written at its offset; offset 0 starts the file anew and a resent block
        /// overwrites itself.
        /// </summary>
        [Route("PUT", "/upload/{key}")]
        void uploadBlock(Call call)
        {
            string bucket;
            string temp = UploadTemp(call, out bucket);
            long offset;
            long have = File.Exists(temp) ? new FileInfo(temp).Length : 0;
            if (!long.TryParse(call.Query["offset"], out offset) || offset < 0 || offset > have)
            {
                throw new HttpError(400, "块的位置不对：" + call.Query["offset"]);
            }
            using (FileStream file = new FileStream(temp, FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.SetLength(offset);
                file.Position = offset;
                file.Write(call.Body, 0, call.Body.Length);
            }
            SendJson(call, new JObject { { "offset", offset + call.Body.Length } });
        }

        /// <summary>
        /// Keeps the finished file under storage\<bucket>\<key> and answers its key and SHA-1.
        /// </summary>
        [Route("POST", "/upload/{key}/done")]
        void uploadDone(Call call)
        {
            string bucket;
            string temp = UploadTemp(call, out bucket);
            long size;
            if (!File.Exists(temp))
            {
                // An empty file sends no block.
                File.WriteAllBytes(temp, new byte[0]);
            }
            if (!long.TryParse(call.Query["size"], out size) || new FileInfo(temp).Length != size)
            {
                throw new HttpError(400, "文件不完整：" + call.Args["key"]);
            }
            string stored = Path.Combine(StateDir("storage", bucket), call.Args["key"]);
            File.Copy(temp, stored, true);
            File.Delete(temp);
            string hash;
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream file = File.OpenRead(stored))
            {
                hash = BitConverter.ToString(sha1.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
            }
            SendJson(call, new JObject { { "key", call.Args["key"] }, { "hash", hash }, { "bucket", bucket } });
        }

        #endregion

        #region save records

        /// <summary>
        /// The last record of the "saves" table that matches, or null.
        /// </summary>
        private JObject FindSave(Func<JObject, bool> match)
        {
            lock (locker)
            {
                JArray saves = Table("saves")["saves"] as JArray;
                return saves == null ? null : saves.Children<JObject>().LastOrDefault(match);
            }
        }

        /// <summary>
        /// Registers an uploaded file (form "response": the upload host's reply) as the user's
        /// save of the game, replacing the earlier one.
        /// </summary>
        [Route("POST", "/api/saves/{gameId}")]
        void registerSave(Call call)
        {
            JObject user = RequireUser(call);
            string gameId = call.Args["gameId"];
            if (!Table("games")["games"].Children<JObject>().Any(g => (string)g["gameId"] == gameId))
            {
                throw new HttpError(404, "没有这个游戏：" + gameId);
            }
            JObject upload;
            try
            {
                upload = JObject.Parse(call.Form["response"] ?? "");
            }
            catch (JsonException)
            {
                throw new HttpError(400, "上传结果无效");
            }
            string bucket = (string)upload["bucket"], key = (string)upload["key"];
            if (bucket == null || key == null || !File.Exists(Path.Combine(StateDir("storage", StoredName(bucket)), StoredName(key))))
            {
                throw new HttpError(400, "没有这个上传的文件：" + key);
            }
            lock (locker)
            {
                JObject table = Table("saves");
                if (!(table["saves"] is JArray))
                {
                    table["saves"] = new JArray();
                }
                JObject old = FindSave(s => (long)s["userId"] == (long)user["id"] && (string)s["gameId"] == gameId);
                if (old != null)
                {
                    old.Remove();
                }
                ((JArray)table["saves"]).Add(new JObject
                {
                    { "userId", user["id"] }, { "gameId", gameId }, { "gameName", call.Form["gameName"] ?? "" },
                    { "bucket", bucket }, { "key", key }, { "hash", upload["hash"] }, { "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                });
                SaveTable("saves");
            }
            SendJson(call, new JObject { { "success", true } });
        }

        /// <summary>
        /// The user's save of the game, on one line that starts with the zip's address.
        /// </summary>
        [Route("GET", "/api/saves/{gameId}")]
        void latestSave(Call call)
        {
            JObject user = RequireUser(call);
            JObject save = FindSave(s => (long)s["userId"] == (long)user["id"] && (string)s["gameId"] == call.Args["gameId"]);
            if (save == null)
            {
                throw new HttpError(404, "您还没有上传这个游戏的存档");
            }
            JObject answer = new JObject { { "url", call.Request.Url.GetLeftPart(UriPartial.Authority) + "/saves/" + Uri.EscapeDataString((string)save["key"]) } };
            foreach (string name in new[] { "gameId", "gameName", "key", "hash", "time" })
            {
                answer[name] = save[name];
            }
            SendJson(call, answer);
        }

        /// <summary>
        /// A registered save's zip; its key is the address.
        /// </summary>
        [Route("GET", "/saves/{key}")]
        void saveFile(Call call)
        {
            JObject save = FindSave(s => (string)s["key"] == call.Args["key"]);
            if (save == null)
            {
                throw new HttpError(404, "没有这个存档：" + call.Args["key"]);
            }
            SendFile(call, Path.Combine(StateDir("storage", (string)save["bucket"]), (string)save["key"]), "application/zip");
        }

        #endregion
    }
}
