using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace seldanix.Tests
{
    /// <summary>
    /// Hosts the StoreServer in process on the port that App.config points the client at, with
    /// a fresh state folder, and runs the client's code in a fresh working folder.
    /// </summary>
    public class StoreServerFixture : IDisposable
    {
        public const int Port = 18090;
        /// <summary>
        /// The file host's port that UserDir writes into the download engine's Setting.ini.
        /// </summary>
        public const int FilePort = 54668;
        public StoreServer.Server Server { get; private set; }
        public string WorkDir { get; private set; }

        public StoreServerFixture()
        {
            string home = AppDomain.CurrentDomain.BaseDirectory;
            WorkDir = Path.Combine(Path.GetTempPath(), "seldanix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkDir);
            Directory.SetCurrentDirectory(WorkDir);
            // Under Mono the test host has no entry assembly, so the settings would not read this
            // App.config: copy its values in before UserDir takes its addresses from them.
            Qiniu.Conf.Config.UP_HOST = ConfigurationManager.AppSettings["Qiniu.UP_HOST"];
            foreach (string group in new[] { "applicationSettings", "userSettings" })
            {
                var section = (ClientSettingsSection)ConfigurationManager.GetSection(group + "/seldanix.Properties.Settings");
                foreach (SettingElement setting in section.Settings)
                {
                    Properties.Settings.Default[setting.Name] = setting.Value.ValueXml.InnerText;
                }
            }
            UserDir.check();
            Server = new StoreServer.Server(Path.Combine(home, "data"), Path.Combine(WorkDir, "server-state"));
            Server.Start(Port, FilePort);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("store")]
    public class StoreCollection : ICollectionFixture<StoreServerFixture>
    {
    }
}
