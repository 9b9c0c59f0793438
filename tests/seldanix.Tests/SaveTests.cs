/*
 * Tests save-game handling: zipping and unzipping a folder, copying a folder over an older copy,
 * and the cloud save round trip. Each test works in its own random folder under the fixture's
 * WorkDir. MakeTree builds a small tree with a text file and 10000 seeded random bytes in slot1,
 * and Tree lists a tree as sorted "relative path=base64" lines, so two trees compare equal only
 * when their paths and contents all match.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Qiniu.IO.Resumable;
using Qiniu.RS;
using seldanix.Service;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class SaveTests
    {
        private readonly string dir;

        public SaveTests(StoreServerFixture fixture)
        {
            dir = Path.Combine(fixture.WorkDir, "saves-" + Guid.NewGuid().ToString("N"));
        }

        private static string[] Tree(string root)
        {
            // Cutting off root.Length leaves the path relative to the root, leading separator
            // included, so trees under different roots can be compared.
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(root.Length) + "=" + Convert.ToBase64String(File.ReadAllBytes(f)))
                .OrderBy(x => x).ToArray();
        }

        private string MakeTree(string name, string text)
        {
            string root = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.Combine(root, "slot1"));
            File.WriteAllText(Path.Combine(root, "profile.cfg"), text);
            byte[] data = new byte[10000];
            // The fixed seed 7 makes every tree hold the same bytes.
            new Random(7).NextBytes(data);
            File.WriteAllBytes(Path.Combine(root, "slot1", "save.dat"), data);
            return root;
        }

        [Fact]
        public void ZippedFolderUnzipsToTheSameFiles()
        {
            string src = MakeTree("Save", "level=3");
            // zipFile writes src + ".zip" beside the folder; for a missing folder it returns
            // false, as asserted below.
            Assert.True(ClientFileOperate.zipFile(src));
            string target = Path.Combine(dir, "out");

            Assert.True(ClientFileOperate.unzipFile(src + ".zip", target));
            Assert.Equal(Tree(src), Tree(target));
            Assert.False(ClientFileOperate.zipFile(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void UnzipRefusesAnEntryClimbingOutOfTheTarget()
        {
            Directory.CreateDirectory(dir);
            string zipPath = Path.Combine(dir, "evil.zip");
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                // An entry name that leads out of whatever folder it is extracted into.
                zip.AddEntry("../escaped.txt", "x");
                zip.Save(zipPath);
            }

            // unzipFile throws IOException here instead of returning false, and nothing is written
            // outside the target.
            Assert.Throws<IOException>(() => ClientFileOperate.unzipFile(zipPath, Path.Combine(dir, "out")));
            Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
        }

        [Fact]
        public void CopyDirCopiesTheTreeOverwritingOlderFiles()
        {
            string src = MakeTree("Game", "new");
            string backup = Path.Combine(dir, "backup", "Game");
            Directory.CreateDirectory(backup);
            // The older file is longer than the new text, so equal trees show the copy replaces it
            // whole, with no old bytes left at the end.
            File.WriteAllText(Path.Combine(backup, "profile.cfg"), "old and longer");

            ClientFileOperate.CopyDir(src, backup);

            Assert.Equal(Tree(src), Tree(backup));
        }

        [Fact]
        public void UploadedSaveIsRegisteredAndItsAddressServesTheZip()
        {
            Assert.NotNull(HttpClient.getInstance().Login("tester", "xingfan2026"));
            string src = MakeTree("StarSave", "level=9");
            ClientFileOperate.zipFile(src);
            string token = new PutPolicy(HttpClient.QiniuBucketStringSave, 3600).Token(null);
            ResumablePut put = new ResumablePut(new Settings(4096, 3), new ResumablePutExtra { Bucket = HttpClient.QiniuBucketStringSave, MimeType = "application/zip" });
            float progress = 0;
            put.Progress += p => progress = p;

            var ret = put.PutFile(token, src + ".zip", Guid.NewGuid().ToString());
            Assert.True(ret.OK, ret.Response);
            // Progress reaches 1 once the whole file is up.
            Assert.Equal(1f, progress);
            // The upload's response registers the save for game 101; the download notice then
            // writes a text file named after the game into saveDir.
            Assert.True(HttpClient.getInstance().NotifyZallavexOfSavefileUpload(ret.Response, "101", "星际航程"));
            Assert.True(HttpClient.getInstance().NotifyZallavexOfSavefileDownload("101", "星际航程"));

            // As UploadDownloadViewModel.DownloadFromCloud reads it.
            string line = File.ReadLines(Path.Combine(UserDir.saveDir.FullName, "星际航程.txt")).First();
            int begin = line.IndexOf("http://");
            string url = line.Substring(begin, line.IndexOf("\"", begin) - begin);
            Assert.Equal(File.ReadAllBytes(src + ".zip"), new WebClient().DownloadData(url));
        }

        [Fact]
        public void NoSaveOfTheGameAnswersFalseAndWritesNothing()
        {
            // A logged-in user who has uploaded no save of this game: the server answers 404.
            Assert.NotNull(HttpClient.getInstance().Login("tester", "xingfan2026"));
            // With no save of this game, the call returns false and writes no game file.
            Assert.False(HttpClient.getInstance().NotifyZallavexOfSavefileDownload("102", "河畔小镇"));
            Assert.False(File.Exists(Path.Combine(UserDir.saveDir.FullName, "河畔小镇.txt")));
        }
    }
}
