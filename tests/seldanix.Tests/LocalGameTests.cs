/*
 * Tests how locally installed games are found and kept: the saved catalogue increment, associating
 * found games with community groups, the registry lookup, and the view model that saves its lists.
 * The tests share the store fixture and its server tables. The last test relies on the view model
 * writing its lists where a new instance reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jayrock.Json;
using Microsoft.Win32;
using seldanix.addition;
using seldanix.Models;
using seldanix.ViewModels;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class LocalGameTests
    {
        private readonly StoreServerFixture fixture;

        public LocalGameTests(StoreServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheCatalogueIncrementIsSavedWhereTheSearchReadsIt()
        {
            // Fetching the catalogue writes the increment to localGameListIncPathString, which is
            // read back here.
            HttpClient.getInstance().GetGameListJson();

            JsonObject inc = jsonHelp.convertJsonData(File.ReadAllText(UserDir.localGameListIncPathString));
            JsonObject riverTown = (JsonObject)((JsonArray)inc["games"])[0];
            Assert.Equal("9102", riverTown["_id"]);
            Assert.Equal("InstallDir", ((JsonObject)riverTown["reg"])["value"]);
            // The shipped base catalogue has the same shape.
            JsonObject baseCatalogue = jsonHelp.convertJsonData(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalGameInfo", "gamelist.json")));
            Assert.All(((JsonArray)baseCatalogue["games"]).Cast<JsonObject>(), g => Assert.NotNull(g["_id"] as string));
        }

        [Fact]
        public void FoundGamesJoinTheirGroupsForTheSessionUserOnly()
        {
            // This is a new HttpClient made through its non-public constructor, not the singleton,
            // so it has no session and associating must fail.
            var client = (HttpClient)Activator.CreateInstance(typeof(HttpClient), true);
            // The list holds two finds of the same game and one empty LocalGame. The server is
            // expected to record 9101 once, under the logged-in account only.
            var found = new List<LocalGame> { new LocalGame("9101", "星际航程", "a.exe"), new LocalGame("9101", "星际航程", "b.exe"), new LocalGame() };
            Assert.False(client.associateCommunityGroup(found));

            client.Login("lily", "lily-pass-9");
            Assert.True(client.associateCommunityGroup(found));
            Assert.Equal(new[] { "9101" }, fixture.Server.Table("local_games")["lily"].Select(t => (string)t));
        }

        [Fact]
        public void RegistryHelperReadsTheCataloguesFullKeyPath()
        {
            // A unique subkey per run keeps runs apart, and the finally block removes it even when
            // an assertion fails.
            string sub = "Software\\seldanix-tests\\" + Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(sub))
            {
                key.SetValue("InstallPath", fixture.WorkDir);
            }
            try
            {
                // The path starts with the hive name. A missing key gives null instead of
                // throwing.
                Assert.Equal(fixture.WorkDir, RegistryHelper.GetRegistryValue("HKEY_CURRENT_USER\\" + sub, "InstallPath"));
                Assert.Null(RegistryHelper.GetRegistryValue("HKEY_CURRENT_USER\\" + sub + "\\Missing", "InstallPath"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(sub);
            }
        }

        [Fact]
        public void TheListsAreSavedOnChangeAndReadAgainOnTheNextStart()
        {
            var page = new LocalGameListViewModel();
            // A fresh view model starts with the download directory as its only search directory.
            Assert.Equal(UserDir.downloadGameDir.FullName, page.LocalGameSearchDirCollection.Single().Path);
            page.LocalGameCollection.Add(new LocalGame("9101", "星际航程", "D:\\Games\\StarVoyage.exe"));
            page.LocalGameSearchDirCollection.Add(new LocalGameSearchDir("D:\\Games"));

            // Adding to either collection saves it, so a second view model reads both lists back
            // and counts one game in its status text.
            var next = new LocalGameListViewModel();
            Assert.Equal("D:\\Games\\StarVoyage.exe", next.LocalGameCollection.Single().Path);
            Assert.Equal(new[] { UserDir.downloadGameDir.FullName, "D:\\Games" }, next.LocalGameSearchDirCollection.Select(d => d.Path));
            Assert.Equal("共 1 个本地游戏", next.StatusText);
        }
    }
}
