// Stand-in for the store's file host and its metafile service, written for this project: a game's
// files for a patch version come from data/gamefiles/<gameId>/<patchVer>/, and the metafile that the
// download engine takes is computed from those files (paths, sizes, SHA-1).
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DownloadEngine;

namespace StoreServer
{
    public partial class Server
    {
        private string gameFilesDir(Call call)
        {
            int patchVer;
            string dir = DataFile("gamefiles", call.Args["gameId"], call.Args["patchVer"]);
            if (!int.TryParse(call.Args["patchVer"], out patchVer) || call.Args["gameId"].Contains("..") || !Directory.Exists(dir))
            {
                throw new HttpError(404, "没有这个游戏版本：" + call.Args["gameId"] + "/" + call.Args["patchVer"]);
            }
            return dir;
        }

        /// <summary>
        /// The session's user must own the call's game.
        /// </summary>
        private void requireOwner(Call call)
        {
            if (!Owns(RequireUser(call), call.Args["gameId"]))
            {
                throw new HttpError(403, "您还没有购买这个游戏");
            }
        }

        /// <summary>
        /// The metafile of a game's patch version, for a game that the session's user owns.
        /// </summary>
        [Route("GET", "/api/games/{gameId}/meta/{patchVer}")]
        private void metafile(Call call)
        {
            requireOwner(call);
            MetaFile meta = MetaFile.FromFolder(gameFilesDir(call), call.Args["gameId"], int.Parse(call.Args["patchVer"]));
            Send(call, Encoding.UTF8.GetBytes(meta.ToString()), "text/plain; charset=utf-8", 200);
        }

        /// <summary>
        /// One game file, for a game that the session's user owns; "Range: bytes=from-[to]" gives
        /// 206 with that part.
        /// </summary>
        [Route("GET", "/files/{gameId}/{patchVer}/{rest}")]
        private void gameFile(Call call)
        {
            requireOwner(call);
            string rest = call.Args["rest"];
            string path = Path.Combine(gameFilesDir(call), rest.Replace('/', Path.DirectorySeparatorChar));
            if (rest.Contains("..") || !File.Exists(path))
            {
                throw new HttpError(404, "没有这个文件：" + rest);
            }
            byte[] data = File.ReadAllBytes(path);
            Match range = Regex.Match(call.Request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
            if (!range.Success)
            {
                Send(call, data, "application/octet-stream", 200);
                return;
            }
            long from = long.Parse(range.Groups[1].Value);
            long to = range.Groups[2].Value == "" ? data.Length - 1 : Math.Min(long.Parse(range.Groups[2].Value), data.Length - 1);
            if (from > to)
            {
                call.Response.AddHeader("Content-Range", "bytes */" + data.Length);
                throw new HttpError(416, "请求的范围无效");
            }
            byte[] part = new byte[to - from + 1];
            Array.Copy(data, from, part, 0, part.Length);
            call.Response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + data.Length);
            Send(call, part, "application/octet-stream", 206);
        }
    }
}
