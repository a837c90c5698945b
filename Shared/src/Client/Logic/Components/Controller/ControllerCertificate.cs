/*
 * Builds the secure-storage name of a client certificate from a distinguished name and the
 * controller host, and checks whether a certificate is stored under that name.
 */
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.Http;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerCertificate
    {
        public static string CreateCertificateStorageName(ControllerUrl controllerUrl, string distinguishedName)
        {
            // For distinguished name "cn=a" and host "h" the name is "cn=a@h"; only the host is
            // taken from the URL.
            return distinguishedName + "@" + controllerUrl.Url.Host;
        }

        public static bool ClientCertificateExists(
            ControllerUrl controllerUrl,
            ISecureStorage secureStorage,
            string distinguishedName)
        {
            string certificateName = CreateCertificateStorageName(controllerUrl, distinguishedName);

            // Check if the correct certificate already exists.
            return secureStorage.FetchClientCertificate(certificateName) != null;
        }
    }
}
