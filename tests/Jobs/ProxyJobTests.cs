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
            _standIns.PlayClient("StratusLite.exe", "local", new[] { StandIns.LoginCredentials("ann", "ann-secret"), "wait:connected", "logout", "wait:login" },
                (client, ui, clientOutput) =>
                {
                    Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                    Assert.Contains("sdp_proxy: gateway 1 'Office' added (10.255.0.", clientOutput);
                    Assert.Contains("sdp_proxy: route 10.10.0.0/16 through gateway 1", clientOutput);
                });
            Assert.Contains("gateway tunnel: login", _standIns.ControllerOutput.ToString());
        }
    }
}
