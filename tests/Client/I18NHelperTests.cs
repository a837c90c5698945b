using Shared.Client.Resources;
using Xunit;

namespace Tests.Client
{
    public class I18NHelperTests
    {
        [Fact]
        public void KnownKeysGiveTheirTextAndUnknownKeysThemselves()
        {
            I18NHelper.SetLanguageFromLocale("xx-YY");

            Assert.Equal("You were signed out because the computer was idle.", I18NHelper.Localize("Warning.SignOutAfterIdle"));
            Assert.Equal("Login failed.", DisplayMessages.LoginFailed);
            Assert.Equal("The certificate was not accepted.", ((AuthenticationDisplayMessages)new CertificateAuthenticationDisplayMessages()).AuthenticationFailed);
            Assert.Equal("No.Such.Key", I18NHelper.Localize("No.Such.Key"));
        }
    }
}
