using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// The requests a gateway makes after its login, each answered through the UI stand-in: the
    /// gateway stand-in sees the answer in the tokens the client hands it next.
    /// </summary>
    public class GatewayRequestJobTests : IClassFixture<StandIns>
    {
        private readonly StandIns _standIns;

        public GatewayRequestJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        private void Answer(string request, params string[] steps)
        {
            _standIns.RestartDriver("--request " + Programs.Quote(request));
            _standIns.PlayClient("Stratus.exe", "local", new[] { StandIns.LoginCredentials("ann", "ann-secret"), "wait:connected" }.Concat(steps).ToArray(),
                (client, ui, clientOutput) => Assert.True(ui.ExitCode == 0, ui.Output + clientOutput));
            var method = request.Substring(0, request.IndexOf('{'));
            Assert.True(Programs.WaitFor(_standIns.DriverOutput, method + " answered"), _standIns.DriverOutput.ToString());
        }

        [Fact]
        public void ReasonGoesToTheGatewayInTheUntrustedClaims()
        {
            Answer("on_reason{\"message\":\"Why do you need the office?\",\"claimSuffix\":\"audit\"}",
                "action:reason:respondReason{\"reason\":\"Release notes\"}", "sleep:5");
            Assert.Contains("on_reason answered: Release notes", _standIns.DriverOutput.ToString());
        }

        [Fact]
        public void OneTimeCodeIsCheckedByTheControllerAndItsClaimGoesToTheGateway()
        {
            Answer("on_otp_authentication{\"message\":\"Enter your one-time code\",\"claimSuffix\":\"wiki\",\"providerId\":\"5bd7b2a8-8fd0-4d5b-9d77-1e4e1c9e1a3f\"}",
                "try:action:mfaCode:respondMfaCode{\"pin\":\"000000\"}", "expect:The one-time password is not valid.",
                "authenticator:action:mfaCode:respondMfaCode", "sleep:5");
        }

        [Fact]
        public void PasswordIsCheckedByTheControllerAndItsClaimGoesToTheGateway()
        {
            Answer("on_password_authentication{\"message\":\"Enter your password again\",\"claimSuffix\":\"pw\"}",
                "action:enterPasswordCredentials:respondEnterPassword{\"password\":\"ann-secret\"}", "sleep:5");
        }

        [Fact]
        public void RevokedTokenIsReplacedByANewOne()
        {
            Answer("on_token_revocation{\"reason\":\"Revoked by the administrator\",\"timeLeft\":0}", "sleep:8");
        }

        [Fact]
        public void RenewalAsksForThePasswordTheControllerNowWants()
        {
            _standIns.RestartDriver("");
            var config = Path.Combine(Programs.Out, "controller", "controller.json");
            var original = File.ReadAllText(config);
            try
            {
                // The password changes while ann is logged in: the renewal with the one the client
                // holds is refused, and the user is asked for the new one.
                var renewal = Task.Run(() =>
                {
                    Assert.True(Programs.WaitFor(_standIns.DriverOutput, "tokens accepted", 60000));
                    File.WriteAllText(config, original.Replace("\"ann-secret\"", "\"ann-new-secret\""));
                    _standIns.Driver("request on_token_renewal_notification{\"timeLeft\":60}");
                });
                _standIns.PlayClient("Stratus.exe", "local", new[]
                {
                    StandIns.LoginCredentials("ann", "ann-secret"),
                    "action:renewCredentials:respondRenewCredentials{\"password\":\"ann-new-secret\"}", "sleep:5"
                }, (client, ui, clientOutput) => Assert.True(ui.ExitCode == 0, ui.Output + clientOutput));
                renewal.Wait();
                Assert.True(Programs.WaitFor(_standIns.DriverOutput, "on_token_renewal_notification answered"), _standIns.DriverOutput.ToString());
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }
    }
}
