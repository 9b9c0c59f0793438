/*
 * Exercises downloading end to end against the shared store server fixture. Each test fetches a
 * game's metafile through the HttpClient singleton, queues the game on the DownloadServer
 * singleton and polls until the task leaves Running. It then compares the downloaded files with
 * the fixture's copies under data/gamefiles. The constructor, which xUnit runs before every test,
 * logs in as the default account, has the download ini prepared and starts the engine in the
 * user's download directory. Each test therefore begins with a session and a started engine.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DownloadEngine;
using seldanix.Download;
using seldanix.Service;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class DownloadTests
    {
        private readonly DownloadServer server = DownloadServer.getInstance();

        public DownloadTests(StoreServerFixture fixture)
        {
            HttpClient.getInstance().Login("tester", "xingfan2026");
            // Setting.ini as the login prepares it (HttpClient.getDownloadIni hands on to UserDir).
            HttpClient.getInstance().getDownloadIni();
            // Asserted here so that a failed engine start shows up as a constructor failure in
            // every test.
            Assert.Equal(ResultStatus.ERR_SUCCESS, server.startEngine(UserDir.downloadDir.FullName));
        }

        private static string serverFile(string gameId, int patchVer, string path)
        {
            // Path of the fixture's own copy of a game file, keyed by game id and patch version;
            // ("101", 1, "data/level1.dat") gives <base>\data\gamefiles\101\1\data/level1.dat.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "gamefiles", gameId, patchVer.ToString(), path);
        }

        private static string localFile(string gameName, string path)
        {
            // The download lands under the game name, not its id, so ("StarVoyage",
            // "StarVoyage.cmd") is <downloadGameDir>\StarVoyage\StarVoyage.cmd.
            return Path.Combine(UserDir.downloadGameDir.FullName, gameName, path);
        }

        private TaskInfo waitEnd(string gameId)
        {
            // Polls at most 200 times at 50 ms, about 10 seconds, while the task is Running, then
            // returns the last state whatever it is. A task that never ends therefore shows up as
            // Running in the caller's assertion instead of hanging the test.
            for (int i = 0; i < 200 && server.progress(gameId).State == TaskState.Running; i++)
            {
                Thread.Sleep(50);
            }
            return server.progress(gameId);
        }

        [Fact]
        public void MetafileListsTheServersFilesAndIsReplacedOnlyWhenAsked()
        {
            // The last argument forces the metafile to be fetched even when one is on disk; the
            // call with false further down shows the other case.
            HttpClient.getInstance().downloadMetafile("201", "StarVoyage Nebula", 1, true);

            Assert.True(DownloadFileServer.searchMetaFile("StarVoyage Nebula", 1));
            // Version 0 is expected to match the stored version-1 metafile while version 2 does
            // not, so 0 acts as any version in the search.
            Assert.True(DownloadFileServer.searchMetaFile("StarVoyage Nebula", 0));
            Assert.False(DownloadFileServer.searchMetaFile("StarVoyage Nebula", 2));
            string metaFile = Path.Combine(UserDir.downloadMetaDir.FullName, DownloadFileServer.findMetaFile("StarVoyage Nebula", 1));
            byte[] pak = File.ReadAllBytes(serverFile("201", 1, "Nebula.pak"));
            // Lower-case hex of the SHA-1 of the server's file, 40 characters, as the metafile
            // records it.
            string sha1 = string.Concat(SHA1.Create().ComputeHash(pak).Select(b => b.ToString("x2")));
            // The metafile is a header line "game <id> <version>" followed by one "<sha1> <length>
            // <path>" line per file.
            Assert.Equal(new[] { "game 201 1", sha1 + " " + pak.Length + " Nebula.pak" }, File.ReadAllLines(metaFile));

            // Overwriting the metafile marks it. The call with false is then seen to leave an
            // existing file untouched, and the one with true to replace it.
            File.WriteAllText(metaFile, "kept");
            HttpClient.getInstance().downloadMetafile("201", "StarVoyage Nebula", 1, false);
            Assert.Equal("kept", File.ReadAllText(metaFile));
            HttpClient.getInstance().downloadMetafile("201", "StarVoyage Nebula", 1, true);
            Assert.StartsWith("game 201 1", File.ReadAllText(metaFile));

            // A version the server lacks throws and leaves no metafile behind.
            Assert.ThrowsAny<Exception>(() => HttpClient.getInstance().downloadMetafile("201", "StarVoyage Nebula", 9, true));
            Assert.False(DownloadFileServer.searchMetaFile("StarVoyage Nebula", 9));

            // The second account has not bought game 201, so it gets the server's refusal text as
            // the exception message, and no metafile is written under the name it asked for.
            HttpClient.getInstance().Login("lily", "lily-pass-9");
            Assert.Equal("您还没有购买这个游戏", Assert.ThrowsAny<Exception>(() => HttpClient.getInstance().downloadMetafile("201", "Nebula", 1, true)).Message);
            Assert.False(DownloadFileServer.searchMetaFile("Nebula", 0));
            // Nor do its files come to her with a metafile got elsewhere.
            Assert.Equal(ResultStatus.ERR_SUCCESS, server.addTask("201", "StarVoyage Nebula", 1, "StarVoyage Nebula", false));
            // The task is accepted because the first account's metafile is still on disk, but it
            // ends with ERR_RECV and no file is written.
            Assert.Equal(ResultStatus.ERR_RECV, waitEnd("201").Result);
            Assert.False(File.Exists(localFile("StarVoyage Nebula", "Nebula.pak")));
            // Removing with true also deletes what is on disk, so later tests do not find this
            // game.
            server.removeDownload("201", "StarVoyage Nebula", true);
        }

        [Fact]
        public void DownloadedGameEqualsTheServersFilesAndTheCheckCatchesAChange()
        {
            HttpClient.getInstance().downloadMetafile("101", "StarVoyage", 1, true);
            Assert.Equal(ResultStatus.ERR_SUCCESS, server.addTask("101", "StarVoyage", 1, "StarVoyage", false));

            TaskInfo info = waitEnd("101");
            Assert.Equal(TaskState.Finished, info.State);
            // A finished task has every byte of its total done.
            Assert.Equal(info.TotalBytes, info.DoneBytes);
            foreach (string path in new[] { "StarVoyage.cmd", "data/level1.dat" })
            {
                Assert.Equal(File.ReadAllBytes(serverFile("101", 1, path)), File.ReadAllBytes(localFile("StarVoyage", path)));
            }
            // check compares the local files with the metafile's hashes, and passes on a fresh
            // download.
            Assert.Equal(ResultStatus.ERR_SUCCESS, server.check("StarVoyage"));

            byte[] level = File.ReadAllBytes(localFile("StarVoyage", "data/level1.dat"));
            // Flipping the low bit of the first byte keeps the file size but changes its SHA-1.
            level[0] ^= 1;
            File.WriteAllBytes(localFile("StarVoyage", "data/level1.dat"), level);
            Assert.Equal(ResultStatus.ERR_CHECKSHA, server.check("StarVoyage"));
            // Downloading again fetches the changed file anew.
            Assert.Equal(ResultStatus.ERR_SUCCESS, server.addTask("101", "StarVoyage", 1, "StarVoyage", false));
            Assert.Equal(TaskState.Finished, waitEnd("101").State);
            Assert.Equal(ResultStatus.ERR_SUCCESS, server.check("StarVoyage"));

            // Removing with true deletes the game directory and its metafile; searching with
            // version 0 then finds no metafile of any version.
            server.removeDownload("101", "StarVoyage", true);
            Assert.False(Directory.Exists(Path.Combine(UserDir.downloadGameDir.FullName, "StarVoyage")));
            Assert.False(DownloadFileServer.searchMetaFile("StarVoyage", 0));
        }

        [Fact]
        public void UnfinishedDownloadComesBackSuspendedAndResumesToTheEnd()
        {
            HttpClient.getInstance().downloadMetafile("102", "RiverTown", 1, true);
            byte[] setup = File.ReadAllBytes(serverFile("102", 1, "setup.cmd"));
            // An earlier session stopped after 20 bytes.
            Directory.CreateDirectory(Path.Combine(UserDir.downloadGameDir.FullName, "RiverTown"));
            // The partial file sits beside the target with a .part suffix. restoreTask takes its
            // length as the bytes done, 20 here, and takes the total from the metafile.
            File.WriteAllBytes(localFile("RiverTown", "setup.cmd") + ".part", setup.Take(20).ToArray());

            Assert.True(server.restoreTask("102", "RiverTown"));
            TaskInfo info = server.progress("102");
            Assert.Equal(TaskState.Suspended, info.State);
            Assert.Equal(20, info.DoneBytes);
            Assert.Equal(setup.Length, info.TotalBytes);

            // Suspending right after resuming must stop the task. A small file may already be
            // Finished, so the check only rules out Running.
            server.resume("102");
            server.suspend("102");
            Assert.NotEqual(TaskState.Running, server.progress("102").State);
            server.resume("102");

            Assert.Equal(TaskState.Finished, waitEnd("102").State);
            Assert.Equal(setup, File.ReadAllBytes(localFile("RiverTown", "setup.cmd")));
            // Once the task has finished there is nothing left to restore, so the same call now
            // returns false.
            Assert.False(server.restoreTask("102", "RiverTown"));
        }
    }
}
