using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// The client program's jobs from its start, against the controller and VPN driver stand-ins,
    /// driven by the UI stand-in.
    /// </summary>
    public class ClientJobTests : IClassFixture<StandIns>
    {
        private readonly StandIns _standIns;

        public ClientJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void ClientSetsUpLogsInConnectsAnswersARemedyAndLogsOut()
        {
            _standIns.PlayClient("Stratus.exe", "local", new[]
            {
                StandIns.LoginCredentials("ann", "ann-secret"), "wait:connected",
                "action:displayMessage:respondMessage", "action:messageOfTheDay:respondMotd", "logout", "wait:login"
            }, (client, ui, clientOutput) =>
            {
                Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                Assert.Contains("shown connected", ui.Output);
                Assert.Contains("\"message\":\"Maintenance tonight\"", ui.Output);
                Assert.Contains("respondMessage -> true", ui.Output);
                Assert.Contains("Welcome to the office network.", ui.Output);
                Assert.True(client.WaitForExit(30000), "the client goes when its UI goes");
            });
            Assert.Contains("tokens accepted", _standIns.DriverOutput.ToString());
        }

        [Fact]
        public void AppShortcutBecomesAvailableAndOpensItsLinkOnceItsRemedyIsAnswered()
        {
            _standIns.PlayClient("Stratus.exe", "local", new[]
            {
                StandIns.LoginCredentials("ann", "ann-secret"), "wait:connected", "expect:\"isAvailable\":true",
                "appTriggered{\"id\":\"Wiki\"}", "action:displayMessage:respondMessage", "sleep:5"
            }, (client, ui, clientOutput) =>
            {
                Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                Assert.Contains("The wiki is read-only tonight.", ui.Output);
                Assert.Contains("browse http://10.20.0.7/", clientOutput);
            });
        }

        [Fact]
        public void GatewayGetsTheDeviceClaimsTheControllerAskedForComputedHere()
        {
            _standIns.RestartDriver();
            _standIns.PlayClient("Stratus.exe", "local", new[] { StandIns.LoginCredentials("ann", "ann-secret"), "wait:connected", "sleep:3" },
                (client, ui, clientOutput) => Assert.True(ui.ExitCode == 0, ui.Output + clientOutput));
            var claims = _standIns.DriverOutput.ToString();
            Assert.Contains("claim fileExists-hosts = " + File.Exists("/etc/hosts").ToString().ToLower(), claims);
            Assert.Contains("claim processRunning-dotnet = true", claims);
            Assert.Contains($"claim regQuery-deviceId = \"{Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Eldemex\EvsaTix", "deviceId", null)}\"", claims);
            Assert.Contains($"claim script-hostname = \"{System.Net.Dns.GetHostName()}\"", claims);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheLoginMessage()
        {
            _standIns.PlayClient("Stratus.exe", "local", new[] { StandIns.LoginCredentials("ann", "wrong"), "expect:Wrong username or password." },
                (client, ui, clientOutput) =>
                {
                    Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                    Assert.Contains("\"externalErrorMessage\":\"Wrong username or password.\"", ui.Output);
                });
        }

        [Fact]
        public void OnBoardingUserLogsInWithTheCodeOfTheSecretShown()
        {
            _standIns.PlayClient("Stratus.exe", "local", new[] { StandIns.LoginCredentials("otto", "otto-secret"), "authenticator:loginMfaCode", "wait:connected" },
                (client, ui, clientOutput) =>
                {
                    Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                    Assert.Contains("Scan the secret into your authenticator", ui.Output);
                });
        }

        [Fact]
        public void UserWithAnAuthenticatorSetUpLogsInWithItsCodeAndNoSecretShown()
        {
            _standIns.PlayClient("Stratus.exe", "local", new[]
            {
                StandIns.LoginCredentials("kim", "kim-secret"), "expect:Confirm the login with your second factor.",
                "authenticator=JBSWY3DPEHPK3PXP:loginMfaCode", "wait:connected"
            }, (client, ui, clientOutput) =>
            {
                Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                Assert.DoesNotContain("otpauth://", ui.Output);
            });
        }

        [Fact]
        public void RadiusChallengeAnsweredWrongIsMadeAgainAndTheNextAnswerLogsIn()
        {
            _standIns.PlayClient("Stratus.exe", "local", new[]
            {
                StandIns.LoginCredentials("rob", "rob-secret"), "expect:Enter the code of your token.", "try:loginMfaCode{\"pin\":\"000000\"}",
                "expect:Please enter the next code.", "authenticator=KRSXG5CTMVRXEZLU:loginMfaCode", "wait:connected"
            }, (client, ui, clientOutput) => Assert.True(ui.ExitCode == 0, ui.Output + clientOutput));
        }

        [Fact]
        public void PushLoginWaitsForTheUserToApproveIt()
        {
            // The user's phone: approves the push once the controller waits for it (404 before).
            var approve = Task.Run(() =>
            {
                for (var attempt = 0; attempt < 120; attempt++)
                {
                    try
                    {
                        PostToController("/push", "username=pia&answer=approve");
                        return true;
                    }
                    catch (WebException)
                    {
                        Thread.Sleep(500);
                    }
                }
                return false;
            });

            _standIns.PlayClient("Stratus.exe", "local", new[] { StandIns.LoginCredentials("pia", "pia-secret"), "wait:connected" }, (client, ui, clientOutput) =>
            {
                Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                Assert.True(approve.Result);
            });
        }

        [Fact]
        public void CertificateLoginSignsWithTheUsersCertificateIssuedByTheControllersCa()
        {
            var home = Programs.NewHome();
            var pki = new TestPki();
            // Mono pairs a stored certificate with its key only when each part of the key has its
            // full length: a key with a shorter part is made again.
            do
            {
                pki.OpenSsl("req -newkey rsa:2048 -nodes -keyout ann.key -out ann.csr -subj /CN=ann");
            }
            while (Regex.Matches(pki.OpenSsl("rsa -in ann.key -noout -text"), @"(privateExponent|exponent1|exponent2|coefficient):\s+([0-9a-f]{2}(?::\s*[0-9a-f]{2})*)").Cast<Match>()
                   .Any(part => part.Groups[2].Value.Count(character => character == ':') + 1 < (part.Groups[1].Value == "privateExponent" ? 256 : 128)));
            pki.OpenSsl($"x509 -req -in ann.csr -CA {StandIns.ControllerState}/ca.pem -CAkey {StandIns.ControllerState}/ca.key -set_serial {DateTime.Now.Ticks} -out ann.pem -days 5");
            pki.OpenSsl("pkcs12 -export -inkey ann.key -in ann.pem -out ann.pfx -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            foreach (var import in new[] { "-add", "-importKey" })
            {
                using (var certmgr = Programs.Start("certmgr", $"{import} -c -p pw My \"{Path.Combine(pki.Folder, "ann.pfx")}\"", null, home))
                {
                    certmgr.WaitForExit();
                }
            }
            var thumbprint = new X509Certificate2(Path.Combine(pki.Folder, "ann.pem")).Thumbprint;

            _standIns.PlayClient("Stratus.exe", "certificate", new[] { $"loginCertificate{{\"thumbprint\":\"{thumbprint}\"}}", "wait:connected" },
                (client, ui, clientOutput) => Assert.True(ui.ExitCode == 0, ui.Output + clientOutput), home);
        }

        [Fact]
        public void SamlLoginOpensTheIdentityProvidersPageAndTakesTheAnswerPostedBack()
        {
            // The user signs in at the identity provider's page; the form it returns posts the
            // answer to the client's return server once the client listens.
            var page = PostToController("/saml/login", "username=ann&password=ann-secret");
            var samlResponse = Regex.Match(page, "name='SAMLResponse' value='([^']*)'").Groups[1].Value;
            var postBack = Task.Run(() =>
            {
                for (var attempt = 0; attempt < 120; attempt++)
                {
                    try
                    {
                        using (var browser = new WebClient())
                        {
                            return Encoding.UTF8.GetString(browser.UploadValues("http://127.0.0.1:29001/", new NameValueCollection { { "SAMLResponse", samlResponse } }));
                        }
                    }
                    catch (WebException)
                    {
                        Thread.Sleep(500);
                    }
                }
                return "the client never listened";
            });

            _standIns.PlayClient("Stratus.exe", "sso", new[] { "loginSaml", "wait:connected" }, (client, ui, clientOutput) =>
            {
                Assert.True(ui.ExitCode == 0, ui.Output + clientOutput);
                Assert.Contains("browse https://127.0.0.1:8443/saml/login", clientOutput);
                Assert.Contains("Login received", postBack.Result);
            });
        }

        /// <summary>
        /// A form posted to the controller stand-in's pages, as a browser does; the page it answers.
        /// </summary>
        private string PostToController(string path, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create($"https://{new Uri(_standIns.ProfileLink("local")).Authority}{path}");
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            var body = Encoding.ASCII.GetBytes(form);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void GatewaySessionIsRebuiltWhenTheDriverDropsItsChannel()
        {
            _standIns.WhileConnected(uiOutput =>
            {
                _standIns.RestartDriver();
                Assert.True(Programs.WaitFor(_standIns.DriverOutput, "tokens accepted", 60000), _standIns.DriverOutput.ToString());
            });
        }

        [Fact]
        public void SiteConfigurationIsSentAgainWhenTheDriverIsOutOfSync()
        {
            _standIns.WhileConnected(uiOutput =>
            {
                Assert.True(Programs.WaitFor(_standIns.DriverOutput, "tokens accepted"), _standIns.DriverOutput.ToString());
                int Sent() => Regex.Matches(_standIns.DriverOutput.ToString(), "site configuration:").Count;
                var sent = Sent();
                _standIns.Driver("out-of-sync");
                for (var waited = 0; Sent() == sent && waited < 30000; waited += 200)
                {
                    Thread.Sleep(200);
                }
                Assert.True(Sent() > sent, _standIns.DriverOutput.ToString());
            });
        }
    }
}
