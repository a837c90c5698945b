using System.IO;
using System.Text;
using System.Threading;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// The headless service under mono-service, configured with the configurator, logging in
    /// unattended against the stand-ins.
    /// </summary>
    public class HeadlessJobTests : IClassFixture<StandIns>
    {
        private readonly StandIns _standIns;

        public HeadlessJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        /// <summary>
        /// The service's status (get -s) once it holds the text, or after a minute.
        /// </summary>
        private static string WaitForStatus(string home, string text)
        {
            var status = Programs.RunUntilItSucceeds("WindowsServiceConfigurator.exe", "get -s", home);
            for (var tries = 0; !status.Output.Contains(text) && tries < 60; tries++)
            {
                Thread.Sleep(1000);
                status = Programs.Run("WindowsServiceConfigurator.exe", "get -s", home);
            }
            return status.Output;
        }

        [Fact]
        public void ConfiguratorSetsTheServiceWhichLogsInUnattendedResetsAndStops()
        {
            var home = Programs.NewHome();
            var serviceOutput = new StringBuilder();
            var service = Programs.StartService("headless", home, serviceOutput);
            try
            {
                var status = Programs.RunUntilItSucceeds("WindowsServiceConfigurator.exe", "get -s", home);
                Assert.True(status.ExitCode == 0, status.Output + serviceOutput);

                // The profile link alone: the service stays up and says why it cannot sign in.
                var set = Programs.Run("WindowsServiceConfigurator.exe", $"set -o {Programs.Quote(_standIns.ProfileLink("local"))}", home);
                Assert.Equal(0, set.ExitCode);
                Assert.Contains("Wrong username or password.", WaitForStatus(home, "Wrong username or password."));
                Assert.False(service.HasExited, serviceOutput.ToString());

                set = Programs.Run("WindowsServiceConfigurator.exe", "set -u ann -p ann-secret", home);
                Assert.Contains("Credentials for username 'ann' set", set.Output);

                var config = Programs.Run("WindowsServiceConfigurator.exe", "get -c", home);
                Assert.Contains("Username is set to 'ann' and password exists", config.Output);

                Assert.Contains("Connected", WaitForStatus(home, "Connected"));

                Programs.Run("WindowsServiceConfigurator.exe", "reset -c", home);
                config = Programs.Run("WindowsServiceConfigurator.exe", "get -c", home);
                Assert.Contains("Neither username nor password is configured", config.Output);

                // Stopped as the service host stops it, the process ends and its pipe is gone.
                using (var stop = Programs.Start("kill", File.ReadAllText(Path.Combine(home, "headless.lock")).Trim()))
                {
                    stop.WaitForExit();
                }
                Assert.True(service.WaitForExit(15000), "the stopped service ends");
                Assert.Contains("The operation has timed out.", Programs.Run("WindowsServiceConfigurator.exe", "get -s", home).Output);
            }
            finally
            {
                Programs.Stop(service);
            }
        }

        [Fact]
        public void AlwaysOnServicePausesAndResumesWithTheDriver()
        {
            var home = Programs.NewHome();
            var serviceOutput = new StringBuilder();
            Programs.Start(Path.Combine(Programs.Root, "stubs", "install.sh"), "AlwaysOn=1").WaitForExit();
            var service = Programs.StartService("headless", home, serviceOutput);
            try
            {
                Programs.RunUntilItSucceeds("WindowsServiceConfigurator.exe", "get -s", home);
                Programs.Run("WindowsServiceConfigurator.exe", $"set -o {Programs.Quote(_standIns.ProfileLink("local"))} -u ann -p ann-secret", home);
                Assert.Contains("Connected", WaitForStatus(home, "Connected"));

                _standIns.Driver("pause on");
                Assert.Contains("Another connection is currently active", WaitForStatus(home, "Another connection is currently active"));
                _standIns.Driver("pause off");
                Assert.Contains("Connected", WaitForStatus(home, "Connected"));
            }
            finally
            {
                Programs.Stop(service);
                Programs.Start(Path.Combine(Programs.Root, "stubs", "install.sh"), "").WaitForExit();
            }
        }
    }
}
