/*
 * Tests the library calls on the HttpClient singleton against the fixture's server: achievements,
 * news, play time, serials and the game plug-in. Each test logs in first through login, so the
 * singleton carries that account's session into the calls. One account is bound to an external
 * platform and the other is not. Achievement lists are built in two steps: the game's list is
 * fetched, then the player's record is merged in with activeGameAchievList.
 */
using System;
using System.IO;
using System.Linq;
using Jayrock.Json;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class LibraryTests
    {
        /// <summary>
        /// The body is empty, but taking the fixture makes xUnit create it and share it across the
        /// store collection.
        /// </summary>
        public LibraryTests(StoreServerFixture fixture)
        {
        }

        private static HttpClient login(string name, string password)
        {
            HttpClient.getInstance().Login(name, password);
            return HttpClient.getInstance();
        }

        [Fact]
        public void AchievementsPutThePlayersUnlockedFirstAndWarnWhileUnbound()
        {
            HttpClient http = login("lily", "lily-pass-9");
            GameAchievementList list = http.getGameAchievements("101");
            Assert.Equal("steam", list.extPlatform);
            // Merging the player's record puts unlocked entries first and fills statue, the image
            // to show and the unlock time.
            list.activeGameAchievList(http.getPlayerAchievement("101"));

            Assert.Equal(new[] { "nebula_walker", "first_flight", "captain" }, list.Select(a => a.name));
            Assert.Equal(new[] { true, false, false }, list.Select(a => a.statue));
            // An unlocked entry shows iconUri and a locked one shows iconLockedUri; iconUri is
            // expected to point at a local file already on disk.
            Assert.Equal(list[0].iconUri, list[0].localImageUri);
            Assert.Equal(list[2].iconLockedUri, list[2].localImageUri);
            Assert.True(File.Exists(list[0].iconUri.LocalPath));
            // This account has no binding to the list's external platform, so a warning is set;
            // the bound account below gets null.
            Assert.Equal("您尚未绑定steam平台的账号,马上去绑定吧！", list.warningInfo);
        }

        [Fact]
        public void BoundPlayerGetsHisExternalIdAndNoWarning()
        {
            HttpClient http = login("tester", "xingfan2026");
            GameAchievementList list = http.getGameAchievements("101");
            list.activeGameAchievList(http.getPlayerAchievement("101"));

            Assert.Equal("76561190000010001", list.ext_id);
            Assert.Null(list.warningInfo);
            Assert.Equal(new[] { "first_flight", "captain" }, list.Where(a => a.statue).Select(a => a.name));
            // The unlock time is a fixed prefix plus TimeHelper.toTime of the server's timestamp
            // string.
            Assert.Equal("解锁于： " + TimeHelper.toTime("1767312000"), list[1].createdTime);
        }

        [Fact]
        public void NewsAndPlayTimeAreParsedFromTheServersReplies()
        {
            HttpClient http = login("tester", "xingfan2026");
            NewsList news = http.getNewsList("101");
            Assert.Equal(new[] { "星际航程 1.2 版更新", "星云 DLC 上线" }, news.Select(n => n.title));
            Assert.Equal("http://127.0.0.1:18090/news/1", news[0].link);

            GameTime played = http.getGameTime("9101");
            Assert.Equal(TimeHelper.toTime("1767225600"), played.lastRunTime);
            // The expected values come from the same helpers applied to the server's raw values,
            // so the test follows TimeHelper's formatting. Game 9102 has never run, so it gets a
            // fixed text.
            Assert.Equal(TimeHelper.toHoursMinite(86400), played.totalTime);
            Assert.Equal("无", http.getGameTime("9102").lastRunTime);
        }

        [Fact]
        public void WithoutASessionTheDetailsAnswerNothingInsteadOfThrowing()
        {
            HttpClient http = login("tester", "xingfan2026");
            // Expiring every cookie for the server URL drops the session; both calls must then
            // return null rather than throw.
            foreach (System.Net.Cookie cookie in http.CookieContainer.GetCookies(new Uri(Properties.Settings.Default.railsServerUrl)))
            {
                cookie.Expired = true;
            }

            Assert.Null(http.getGameTime("9101"));
            Assert.Null(http.getPlayerAchievement("101"));
        }

        [Fact]
        public void SerialRegistrationAddsTheGameAndRefusesUsedAndUnknownSerials()
        {
            HttpClient http = login("lily", "lily-pass-9");
            // The reply to a good serial names the game. Afterwards the game list holds game 102
            // with its serial, and reusing that serial or sending an unknown one throws with the
            // server's message.
            Assert.Contains("河畔小镇", http.registSerial("RVTN-5522-HB81-ZC09"));

            JsonArray games = (JsonArray)jsonHelp.convertJsonData(http.getGameList())["games"];
            Assert.Contains(games.Cast<JsonObject>(), g => g["user_game_serial"] is JsonObject game && game["gameId"].ToString() == "102");
            Assert.Equal("RVTN-5522-HB81-ZC09", http.getSerialList("102").Single().value);
            Assert.Equal("该序列号已被使用", Assert.ThrowsAny<Exception>(() => http.registSerial("RVTN-5522-HB81-ZC09")).Message);
            Assert.Equal("序列号无效，请检查后重新输入", Assert.ThrowsAny<Exception>(() => http.registSerial("XXXX-0000")).Message);
        }

        [Fact]
        public void PlugInAnswersFromItsIniThroughGreenGameShell()
        {
            HttpClient http = login("tester", "xingfan2026");
            // The game's ini and plug-in DLL are fetched into gameShellDir before GreenGameShell
            // is built for that game id.
            http.getGameIni("101", UserDir.gameShellDir + "\\101.ini");
            http.getGameShell("101", UserDir.gameShellDir + "\\GameShell_101.dll");
            GreenGameShell shell = new GreenGameShell("101", "StarVoyage");
            string exe = UserDir.downloadGameDir + "\\StarVoyage\\StarVoyage.cmd";

            Assert.Equal(exe, shell.getExeFile());
            Assert.False(shell.installed());
            Directory.CreateDirectory(UserDir.downloadGameDir + "\\StarVoyage");
            File.WriteAllText(exe, "");
            // installed() follows whether the executable exists, so an empty file is enough to
            // turn it true.
            Assert.True(shell.installed());
        }
    }
}
