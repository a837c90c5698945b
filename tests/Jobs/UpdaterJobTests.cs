using System;
using System.IO;
using System.Linq;
using System.Text;
using Stratus.WindowsClient.Updater;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// The updater service under mono-service, handed installers by the client's updater client.
    /// </summary>
    public class UpdaterJobTests
    {
        [Fact]
        public void UpdaterRefusesMissingAndUnsignedInstallersRunsOneSignedLikeItselfAndReinstallsItself()
        {
            var pki = new TestPki();
            var app = Path.Combine(pki.Folder, "app");
            Directory.CreateDirectory(app);
            foreach (var file in Directory.GetFiles(Programs.Out))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            var updater = Path.Combine(app, "Updater.exe");
            File.Copy(pki.Sign(updater, "Eldemex"), updater, true);
            var signedInstaller = pki.Sign(Path.Combine(app, "Installer.exe"), "Eldemex");
            var unsignedInstaller = Path.Combine(app, "Installer.exe");
            var installerLog = Path.Combine(pki.Folder, "installer.log");
            Environment.SetEnvironmentVariable("STRATUS_INSTALLER_LOG", installerLog);
            Environment.SetEnvironmentVariable("STRATUS_SCM_DIR", Path.Combine(pki.Folder, "scm"));

            var serviceOutput = new StringBuilder();
            var service = Programs.Start("mono-service", $"--debug -l:{Path.Combine(pki.Folder, "updater.lock")} -d:{app} {updater} service", serviceOutput);
            try
            {
                using (var client = new UpdaterClient())
                {
                    for (var tries = 0; ; tries++)
                    {
                        try
                        {
                            client.Start();
                            break;
                        }
                        catch (TimeoutException) when (tries < 10)
                        {
                        }
                    }

                    Assert.False(client.TryUpdate(Path.Combine(pki.Folder, "missing installer.exe")));
                    Assert.False(client.TryUpdate(unsignedInstaller));
                    Assert.False(client.TryUpdate(pki.Sign(unsignedInstaller, "Someone")));
                    Assert.True(client.TryUpdate(signedInstaller));
                }

                for (var waited = 0; !File.Exists(installerLog) && waited < 60000; waited += 500)
                {
                    System.Threading.Thread.Sleep(500);
                }
                Assert.Contains("installer.exe ran with: /S /X", File.ReadAllText(installerLog));

                // After the install the bootloader ("self") reinstalls and starts the updater service.
                var serviceLock = Path.Combine(pki.Folder, "scm", "EvsatixUpdateService.lock");
                for (var waited = 0; !File.Exists(serviceLock) && waited < 60000; waited += 500)
                {
                    System.Threading.Thread.Sleep(500);
                }
                Assert.True(File.Exists(serviceLock), "the updater service was not reinstalled");
                Assert.Contains("restart/5000", File.ReadAllText(Path.Combine(pki.Folder, "scm", "EvsatixUpdateService.failure")));
            }
            finally
            {
                Programs.Stop(service);
                foreach (var lockFile in Directory.Exists(Path.Combine(pki.Folder, "scm")) ? Directory.GetFiles(Path.Combine(pki.Folder, "scm"), "*.lock") : new string[0])
                {
                    try
                    {
                        System.Diagnostics.Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).Kill();
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }
    }
}
