/*
 * Tests login, the version check, the saved-user file and log uploads against the in-process store
 * server from StoreServerFixture. Joining the "store" collection makes xUnit share one fixture
 * across these classes and run them one after another, which matters because HttpClient, Client
 * and PipeManager are singletons whose cookies and current user carry over between tests. A
 * successful Login leaves a session cookie in HttpClient's CookieContainer, and the later send
 * calls depend on it. The uploaded helper reads what the server stored, so a test can compare it
 * with what the client held locally.
 */
using System;
using System.IO;
using System.Net;
using seldanix.Configuration;
using seldanix.Service;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class LoginTests
    {
        private readonly StoreServerFixture fixture;

        public LoginTests(StoreServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Reads a file the server saved for one user under its state folder
        /// "uploads/&lt;user&gt;".
        /// </summary>
        private string uploaded(string user, string file)
        {
            return File.ReadAllText(Path.Combine(fixture.Server.StateDir("uploads", user), file));
        }

        [Fact]
        public void RightPasswordGivesAccountAvatarsAndPipeUser()
        {
            // Login both returns the account data and sets PipeManager's CurrentUser, which is why
            // the pipe user is checked here too.
            UserInfoManager user = HttpClient.getInstance().Login("tester", "xingfan2026");

            Assert.Equal(10001u, Convert.ToUInt32(user.acountIDForStore));
            Assert.Equal("http://127.0.0.1:18090/avatars/tester_small.png", user.smallAvatarAdress);
            Assert.Equal("http://127.0.0.1:18090/avatars/tester_big.png", user.bigAvatarAdress);
            Assert.Equal("星帆测试员", Pipe.PipeManager.GetInstance().CurrentUser.NickName);
            Assert.Equal(10001u, Pipe.PipeManager.GetInstance().CurrentUser.Id);

            // downloadAvatar returns a file URI; matching tester_middle.png from the test data
            // shows it fetches the middle-size avatar, not the small or big ones whose addresses
            // are asserted above.
            Uri avatar = user.downloadAvatar();
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "avatars", "tester_middle.png")),
                File.ReadAllBytes(avatar.LocalPath));
        }

        [Fact]
        public void WrongPasswordThrowsTheServersMessage()
        {
            // The exception's message equals the text the server answered with, so the client
            // passes the server's error through unchanged.
            Exception e = Assert.ThrowsAny<Exception>(() => HttpClient.getInstance().Login("tester", "xingfan2025"));
            Assert.Equal("用户名或密码错误", e.Message);
        }

        [Fact]
        public void VersionCheckComparesMajorMinorBuild()
        {
            ClientVersion onServer = HttpClient.getInstance().getServerLatestVersion();
            // The cases below show how oldThan orders versions: 1.9.9 is older than 2.0.0 because
            // major decides first; 1.2.0 is not older than 1.1.9 because minor outranks build;
            // 1.1.1 is older than 1.1.2 because build decides when the rest are equal; and a
            // version is never older than itself.
            Assert.False(Client.getInstance().getLocalVersion().oldThan(onServer));
            Assert.True(new ClientVersion(0, 9, 9).oldThan(onServer));
            Assert.True(new ClientVersion(1, 9, 9).oldThan(new ClientVersion(2, 0, 0)));
            Assert.False(new ClientVersion(1, 2, 0).oldThan(new ClientVersion(1, 1, 9)));
            Assert.True(new ClientVersion(1, 1, 1).oldThan(new ClientVersion(1, 1, 2)));
            Assert.False(onServer.oldThan(onServer));

            // downloadUpdate returns the local path of the downloaded installer script.
            string setup = Client.getInstance().downloadUpdate();
            Assert.Equal("seldanix-setup-1.0.0.cmd", Path.GetFileName(setup));
            Assert.Contains("setup", File.ReadAllText(setup));
        }

        [Fact]
        public void SavedUserIsEncryptedOnDiskAndReadBackAsTyped()
        {
            // The password goes in already DES-encrypted and comes back from readFile as plain
            // text, so readFile decrypts it while saveFile stores it as given.
            UserSettingFile.saveFile(new User { UserName = "tester", UserPassword = MemoryPassword.EncryptDES("xingfan2026") });
            Assert.DoesNotContain("xingfan2026", File.ReadAllText(UserSettingFile.userFile));
            User user = UserSettingFile.readFile();
            Assert.Equal("tester", user.UserName);
            Assert.Equal("xingfan2026", user.UserPassword);

            // Not remembered: the password is kept empty and read back empty.
            UserSettingFile.saveFile(new User { UserName = "tester" });
            Assert.Equal("", UserSettingFile.readFile().UserPassword);
        }

        [Fact]
        public void LogsAreClearedOnlyWhenTheServerTookThem()
        {
            // Expiring every cookie for the server ends any session an earlier test left, so the
            // first send runs logged out.
            foreach (Cookie cookie in HttpClient.getInstance().CookieContainer.GetCookies(new Uri(fixture.Server.BaseUrl)))
            {
                cookie.Expired = true;
            }
            UerActionLog.WriteUserActionLog(new UserAction(ActionType.ACTION_CLIENT_LOGIN, "lily"));
            string actions = UerActionLog.readFromFile();

            // Refused by the server, sendUserAction throws the server's message and leaves the
            // local log as it was, so no action is lost.
            Exception e = Assert.ThrowsAny<Exception>(() => Client.getInstance().sendUserAction());
            Assert.Equal("请先登录", e.Message);
            Assert.Equal(actions, UerActionLog.readFromFile());

            HttpClient.getInstance().Login("lily", "lily-pass-9");
            Assert.True(Client.getInstance().sendUserAction());
            Assert.Equal("", UerActionLog.readFromFile());
            // The server's copy holds the local log text followed by one newline.
            Assert.Equal(actions + "\n", uploaded("lily", "userActions.txt"));

            ErrorLog.WriteErrorLog(new Exception("upload me"));
            Assert.True(Client.getInstance().sendErrorLog());
            // The error log file is emptied only after the server has taken it.
            Assert.Equal("", File.ReadAllText(ErrorLog.errorLogFile));
            Assert.Contains("upload me", uploaded("lily", "errorLog.txt"));

            // Where the machine can't be queried (WMI here), its entries are sent as unknown.
            Assert.True(Client.getInstance().sendClientData());
            // The value is spelled "unknowInfo", exactly as the client writes it.
            Assert.Contains("\"ram\":\"unknowInfo\"", uploaded("lily", "computer.json"));
        }
    }
}
