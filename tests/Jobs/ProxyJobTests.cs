using System;
using System.Text;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// The proxy ("Lite") client from its start: logged in through the controller stand-in, it
    /// hands its sites to the proxy engine stand-in and reaches the site's gateway.
    /// </summary>
    public class ProxyJobTests : IClassFixture<StandIns>
    {
        private readonly StandIns _standIns;

        public ProxyJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void ProxyClientDeploysItsSitesToTheProxyEngine()
        {
            var home = Programs.NewHome();
            var pipe = "tests" + Guid.NewGuid().ToString("N");
            var clientOutput = new StringBuilder();
            using (var client = Programs.Mono("StratusLite.exe", $"-u {pipe} -c", clientOutput, home))
            {
                Assert.True(Programs.WaitFor(clientOutput, "Process starting"), clientOutput.ToString());
                var ui = Programs.Run("Ui.exe", $"--pipe evsatix.ui.{pipe} " + string.Join(" ",
                    Programs.Quote($"setProvidedUrl{{\"url\":\"{_standIns.ProfileLink("local")}\"}}"),
                    "verifyUserApproval", "wait:login",
                    Programs.Quote("loginCredentials{\"username\":\"ann\",\"password\":\"ann-secret\",\"rememberMe\":false,\"useStoredCredentials\":false}"),
                    "wait:connected", "logout", "wait:login"), home);

                Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                Assert.Contains("sdp_proxy: gateway 1 'Office' added (10.255.0.", clientOutput.ToString());
                Assert.Contains("sdp_proxy: route 10.10.0.0/16 through gateway 1", clientOutput.ToString());
                Programs.Stop(client);
            }
            Assert.Contains("gateway tunnel: login", _standIns.ControllerOutput.ToString());
        }
    }
}
