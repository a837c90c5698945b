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

        [Fact]
        public void ConfiguratorSetsTheServiceWhichLogsInUnattendedAndResets()
        {
            var home = Programs.NewHome();
            var serviceOutput = new StringBuilder();
            var service = Programs.StartService("headless", home, serviceOutput);
            try
            {
                var status = Programs.RunUntilItSucceeds("WindowsServiceConfigurator.exe", "get -s", home);
                Assert.True(status.ExitCode == 0, status.Output + serviceOutput);

                var set = Programs.Run("WindowsServiceConfigurator.exe", $"set -o {Programs.Quote(_standIns.ProfileLink("local"))} -u ann -p ann-secret", home);
                Assert.Equal(0, set.ExitCode);
                Assert.Contains("Credentials for username 'ann' set", set.Output);

                var config = Programs.Run("WindowsServiceConfigurator.exe", "get -c", home);
                Assert.Contains("Username is set to 'ann' and password exists", config.Output);

                for (var tries = 0; !status.Output.Contains("Connected") && tries < 60; tries++)
                {
                    Thread.Sleep(1000);
                    status = Programs.Run("WindowsServiceConfigurator.exe", "get -s", home);
                }
                Assert.Contains("Connected", status.Output);

                Programs.Run("WindowsServiceConfigurator.exe", "reset -c", home);
                config = Programs.Run("WindowsServiceConfigurator.exe", "get -c", home);
                Assert.Contains("Neither username nor password is configured", config.Output);
            }
            finally
            {
                Programs.Stop(service);
            }
        }
    }
}
