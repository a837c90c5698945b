using System.IO;
using System.Text;
using System.Threading;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// The SSO (PLAP) service under mono-service, driven by the logon credential provider's
    /// stand-in before any user session exists.
    /// </summary>
    public class PlapJobTests : IClassFixture<StandIns>
    {
        private readonly StandIns _standIns;

        public PlapJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void LogonProviderLogsTheUserInThroughTheSsoServiceAndOut()
        {
            var home = Programs.NewHome();
            var service = Programs.StartService("plap", home, new StringBuilder());
            try
            {
                var logon = Programs.RunUntilItSucceeds("Ui.exe", "--logon check_config", home);
                Assert.Contains("check_config -> {\"success\":false}", logon.Output);

                // The configurator reaches the SSO service when the registry says IsPlap.
                Programs.Start("bash", $"{Programs.Quote(Path.Combine(Programs.Root, "stubs", "install.sh"))} {Programs.Quote(Programs.Out)} IsPlap=1").WaitForExit();
                var set = Programs.Run("WindowsServiceConfigurator.exe", $"set -o {Programs.Quote(_standIns.ProfileLink("local"))}", home);
                Programs.Start("bash", $"{Programs.Quote(Path.Combine(Programs.Root, "stubs", "install.sh"))} {Programs.Quote(Programs.Out)}").WaitForExit();
                Assert.Contains("Controller URL is set to '127.0.0.1'", set.Output);

                logon = Programs.Run("Ui.exe", "--logon check_config " + string.Join(" ",
                    Programs.Quote("request_initialize{\"username\":\"ann\",\"domain\":\"LOCAL\"}"),
                    "until:check_initialize:Initialized",
                    Programs.Quote("request_login{\"username\":\"ann\",\"domain\":\"LOCAL\",\"password\":\"ann-secret\"}"),
                    "until:get_login_status:Success", "until:get_status:Connected", "request_logout"), home);

                Assert.True(logon.ExitCode == 0, logon.Output);
                Assert.Contains("check_config -> {\"success\":true}", logon.Output);
                Assert.Contains("request_logout -> {\"success\":true}", logon.Output);
            }
            finally
            {
                Programs.Stop(service);
            }
        }
    }
}
