/*
 * Returns CA certificates as strings: the current one by controller URL, the next by claims token.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    public interface ICaCertificateFetcher
    {
        string GetCaCertificate(ControllerUrl controllerUrl);
        string GetNextCaCertificate(ClaimsToken claimsToken);
    }
}
