/*
 * Certificate-based login: the UI sets the available certificates and picks one by thumbprint,
 * while ServiceResponse picks one by its preferred name and submits.
 */
using System.Collections.Generic;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class CertificateLoginAction : AuthenticationLoginAction
    {
        public List<SecureCertificate> Certificates { get; set; }

        public SecureCertificate SelectedCertificate { get; set; }

        public void SetCertificateThumbprint(string certificateThumbprint)
        {
            // Matches on Id. The selection becomes null if Certificates is null or no certificate
            // matches.
            SelectedCertificate = Certificates?.Find(cert => cert.Id == certificateThumbprint);
        }

        public override void ServiceResponse(IConfiguratorManager configurationManager)
        {
            // Matches by Name against the configured preferred certificate name. Submit runs even
            // when nothing matched, leaving SelectedCertificate null.
            SelectedCertificate = Certificates?.Find(
                cert => cert.Name == configurationManager.PreferredAuthenticationCertificateName);
            Submit();
        }
    }
}
