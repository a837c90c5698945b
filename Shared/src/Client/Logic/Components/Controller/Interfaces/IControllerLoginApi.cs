/*
 * Controller login steps: initialize with a URL, CA fingerprint and provider name, log in, handle
 * on-boarding OTP, retrieve the entitlement token and store the client certificate;
 * IsControllerInitialized reports initialization state.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller.Interfaces
{
    public interface IControllerLoginApi
    {
        bool IsControllerInitialized();
        /// <summary>
        /// The identity provider and any new certificate come back as out parameters.
        /// </summary>
        void InitializeController(ControllerUrl controllerUrl, string caFingerprint, string identityProviderName, out IdentityProvider identityProvider, out string newCertificate);
        void Login(LoginData loginData, AuthenticationDisplayMessages displayMessages);
        IOtpSeed InitializeOnBoardingOtpSeed();
        void ValidateOnBoardingOtp(IOtpSeed seed, string otp, ref bool canceled);
        
        void RetrieveEntitlementToken(LoginData loginData);
        void StoreClientCertificate();
        void CleanUp();
    }
}
