using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;
using System;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Client of the controller API for sign-in, tokens, OTP, certificates, identity providers and
    /// script download.
    /// </summary>
    public interface IControllerFetcher : IDisposable
    {
        AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string onBoardingCookie);
        ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken);
        /// <summary>
        /// The untrusted claims token is optional and defaults to null.
        /// </summary>
        AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken = null);

        IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo);
        IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, System.Guid providerId, string password);
        /// <summary>
        /// extraTimeout defaults to 0, keeping the base timeout unless extended.
        /// </summary>
        AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string onBoardingRadiusState, int extraTimeout = 0);
        ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info);
        ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info);
        /// <summary>
        /// Sends the public key and returns the signed VPN certificate as a string.
        /// </summary>
        string SignVpnCertificate(ClaimsToken claimsToken, string publicKey);
        
        string GetCaCertificate();
        string GetNextCaCertificate(ClaimsToken claimsToken);
        
        /// <summary>
        /// Getting all authentication providers from the controller.
        /// </summary>
        System.Collections.Generic.List<IdentityProvider> GetProviderNames();

        /// <summary>
        /// Getting a specific authentication provider from the controller by its name.
        /// </summary>
        IdentityProvider GetProviderByName(string name);

        /// <summary>
        /// Getting a specific authentication provider from the controller by its id.
        /// </summary>
        IdentityProvider GetProviderById(Guid id);

        /// <summary>
        /// Downloading given scripts from the controller and return them as zipped base64 encoded lines.
        /// </summary>
        System.Collections.Generic.List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, System.Collections.Generic.IEnumerable<string> scriptsToDownload);
    }
}
