namespace Shared.Client.Resources
{
    /// <summary>
    /// The message a failed login shows; each kind of login has its own.
    /// </summary>
    public class AuthenticationDisplayMessages
    {
        public virtual string AuthenticationFailed => I18NHelper.Localize("Authentication.Failed");
    }

    public class CertificateAuthenticationDisplayMessages : AuthenticationDisplayMessages
    {
        public override string AuthenticationFailed => I18NHelper.Localize("Authentication.CertificateFailed");
    }

    public class SamlAuthenticationDisplayMessages : AuthenticationDisplayMessages
    {
        public override string AuthenticationFailed => I18NHelper.Localize("Authentication.SamlFailed");
    }
}
