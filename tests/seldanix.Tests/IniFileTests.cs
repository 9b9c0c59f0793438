/*
 * Checks IniFile reading and writing on a new file for each test, named with a GUID in the
 * fixture's work directory, since xUnit builds the class again for every test. Keys written into
 * two sections must read back per section, and a key written twice must keep a single line holding
 * the newer value. Reading trims spaces around '=', keeps backslashes, and yields an empty string
 * for a missing key or a missing file.
 */
using System.IO;
using seldanix.Ini;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class IniFileTests
    {
        private readonly string path;

        public IniFileTests(StoreServerFixture fixture)
        {
            path = Path.Combine(fixture.WorkDir, "test-" + System.Guid.NewGuid().ToString("N") + ".ini");
        }

        [Fact]
        public void WrittenKeysReadBackPerSectionAndRewriteInPlace()
        {
            IniFile ini = new IniFile(path);
            ini.IniWriteValue("Network", "ServerAddr", "tracker.example");
            ini.IniWriteValue("Connection", "MaxUpload", "256");
            ini.IniWriteValue("Network", "ServerPort", "54668");
            ini.IniWriteValue("Network", "ServerAddr", "127.0.0.1");

            Assert.Equal("127.0.0.1", ini.IniReadValue("Network", "ServerAddr"));
            Assert.Equal("54668", ini.IniReadValue("Network", "ServerPort"));
            Assert.Equal("256", ini.IniReadValue("Connection", "MaxUpload"));
            // A key asked for in the wrong section gives an empty string, not the value from
            // another section.
            Assert.Equal("", ini.IniReadValue("Connection", "ServerAddr"));
            Assert.Single(File.ReadAllLines(path), l => l.StartsWith("ServerAddr"));
        }

        [Fact]
        public void GameIniFlagsAndMissingKeys()
        {
            File.WriteAllText(path, "[UI]\r\nachieve=True\r\nrevoke = False\r\n\r\n[SavLoc]\r\npath=Saves\\Slot1\r\ncase=Documents\r\n");
            IniFile ini = new IniFile(path);

            Assert.Equal("True", ini.IniReadValue("UI", "achieve"));
            Assert.Equal("False", ini.IniReadValue("UI", "revoke"));
            Assert.Equal("Saves\\Slot1", ini.IniReadValue("SavLoc", "path"));
            Assert.Equal("", ini.IniReadValue("UI", "uninstall"));
            Assert.Equal("", new IniFile(path + ".missing").IniReadValue("UI", "achieve"));
        }
    }
}
