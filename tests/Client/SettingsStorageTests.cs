using System;
using System.IO;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Stratus.WindowsClient.SettingsManagement;
using Stratus.WindowsClient.SettingsManagement.ProfileStorage;
using Tests.Support;
using Xunit;
using Optional.Unsafe;
using Settings = Torlavio.Stratus.WindowsClient.Properties.Application;

namespace Tests.Client
{
    public class SettingsStorageTests
    {
        [Fact]
        public void SettingsWrittenThroughTheManagerAreReadBackAfterAReload()
        {
            var settings = new SettingsManager();
            var name = "tester " + Guid.NewGuid().ToString("N");
            settings.DisplayName = name;
            settings.ControllerUrl = new Uri("https://controller.test:8443/?config=abc");
            settings.HasPendingVersionUpdate = true;

            Settings.Default.Reload();
            Settings.Default.HasPendingVersionUpdate = false;
            Settings.Default.Save();

            Assert.Equal(name, new SettingsManager().DisplayName);
            Assert.Equal("abc", Shared.Client.Url.UrlFormatter.GetUrlConfig(new SettingsManager().ControllerUrl));
            Assert.False(settings.HasPendingVersionUpdate);
        }

        [Fact]
        public void SecureStorageKeepsCredentialsCertificatesAndProfiles()
        {
            var storage = new SecureStorage(new CertificateManager("StratusTests"), new Keychain("StratusTests" + Guid.NewGuid().ToString("N") + ":"));
            storage.StoreCredentials(new Credentials("ann", "ann-secret"));
            Assert.Equal("ann-secret", storage.FetchCredentials().Password);
            storage.RemoveCredentials();
            Assert.Null(storage.FetchCredentials());

            var ca = new TestPki().CaPem;
            storage.StoreCaCertificate("controller.test", ca);
            Assert.Equal(ca.Replace("\r", "").Trim(), storage.FetchCaCertificate("controller.test").Trim());

            storage.StoreProfile("p1", "{\"name\":\"office\"}");
            Assert.Contains("p1", storage.FetchProfileIds());
            Assert.Equal("{\"name\":\"office\"}", storage.LoadProfile("p1"));
            storage.RemoveProfile("p1");
            Assert.Null(storage.LoadProfile("p1"));
        }

        [Fact]
        public void ProfileManagerKeepsItsDataEncrypted()
        {
            var file = Path.Combine(Path.GetTempPath(), "stratus-tests-" + Guid.NewGuid().ToString("N"), "profiles");
            var manager = new ProfileManager(file);
            Assert.True(manager.CanWrite());
            var data = new ProfilesDataContract();
            data.Profiles["p1"] = "secret profile";

            Assert.True(manager.StoreProtectedData(data));

            Assert.DoesNotContain("secret profile", File.ReadAllText(file));
            Assert.Equal("secret profile", new ProfileManager(file).ReadProtectedData().ValueOrFailure().Profiles["p1"]);
        }
    }
}
