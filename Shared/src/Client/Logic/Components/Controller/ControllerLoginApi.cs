/*
 * Runs a first-time login against a controller and turns its failures into user-facing
 * ErrorMessageException messages. InitializeController stores the controller URL, gets and checks
 * the CA certificate, initializes the core API and resolves an identity provider, which it hands
 * back to the caller instead of keeping it. Login then stores the identity provider and device
 * info from LoginData and runs three steps in order: claims token, entitlement tokens, VPN
 * certificate. The failures Login catches clear the login tokens first; redirects and on-boarding
 * OTP requests are rethrown unchanged. ValidateOnBoardingOtp uses the state that Login left
 * behind, and CleanUp resets all of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Openssl.Exceptions;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    #region controller API, login, and identity provider

    public class ControllerLoginApi : IControllerLoginApi
    {
        /// <summary>
        /// Set by SetNewController before any request is made, so it stays set even when
        /// certificate retrieval then fails; every login step checks it through IsOperationValid.
        /// </summary>
        private ControllerUrl _controllerUrl;
        /// <summary>
        /// This field and _deviceInfo are assigned only in Login, from LoginData;
        /// InitializeController returns the provider through its out parameter and does not store
        /// it.
        /// </summary>
        private IdentityProvider _identityProvider;
        private DeviceClaims.Interfaces.DeviceInfo _deviceInfo;

        private readonly ControllerApi _controllerApi;
        private readonly ICertificateProvider _certificateProvider;
        private readonly App.Interfaces.ISecureStorage _secureStorage;
        private readonly ITokenProvider _tokenProvider;

        public ControllerLoginApi(ControllerApi controllerApi,
            ICertificateProvider certificateProvider,
            App.Interfaces.ISecureStorage secureStorage,
            ITokenProvider tokenProvider)
        {
            _controllerApi= controllerApi;
            _certificateProvider = certificateProvider;
            _secureStorage = secureStorage;
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Clears only the tokens; URL, identity provider and device info stay, so a retry or an
        /// OTP follow-up can still use them.
        /// </summary>
        private void CleanLoginTokens()
        {
            _tokenProvider.ClaimsToken = null;
            _tokenProvider.AuthorizationData = null;
            _certificateProvider.CleanLoginTokens();
        }

        /// <summary>
        /// The URL is always required; with checkAll the identity provider and device info are
        /// required too. Login calls it without checkAll because it assigns those two fields right
        /// after.
        /// </summary>
        private void IsOperationValid(bool checkAll = false)
        {
            if (_controllerUrl == null)
            {
                Log.Error("Login called without Controller URL.");
                throw new InvalidOperationException();
            }

            if (!checkAll)
            {
                return;
            }

            if (_identityProvider == null)
            {
                Log.Error("Login called without Identity Provider.");
                throw new InvalidOperationException();
            }

            if (_deviceInfo == null)
            {
                Log.Error("Login called without Device Info.");
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// True only after both InitializeController and Login have run and ControllerApi reports
        /// itself initialized; false again after CleanUp.
        /// </summary>
        public bool IsControllerInitialized()
        {
            return _controllerUrl != null &&
                   _identityProvider != null &&
                   _deviceInfo != null &&
                   _controllerApi.IsInitialized;
        }

        public void InitializeController(ControllerUrl controllerUrl, 
                                         string caFingerprint, 
                                         string identityProviderName, 
                                         out IdentityProvider identityProvider,
                                         out string newCertificate)
        {
            // newCertificate comes back null when no new CA was retrieved or when a certificate
            // migration took its place; the fingerprint check is then skipped.
            SetNewController(controllerUrl, out newCertificate);

            if (newCertificate != null)
            {
                // Exact string comparison; a mismatch is reported with the invalid-certificate
                // message and false, which the file's own comments treat as not actionable.
                if (OpenSslProvider.GetCertificateFingerprintSha256(newCertificate) != caFingerprint)
                {
                    Log.Info("CA fingerprint does not match the one from the URL.");
                    throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, false);
                }

                Log.Info("CA fingerprint verified.");
            }

            // Looked up only after the certificate step succeeded, because any failure above
            // throws.
            identityProvider = FetchIdentityProvider(identityProviderName);
            Log.Info("Identity Provider " + identityProviderName + " found.");
        }

        private void SetNewController(ControllerUrl controllerUrl, out string newCertificate)
        {
            _controllerUrl = controllerUrl;
            Log.Debug($"[SetControllerUrl: hostInfo '{controllerUrl}']");

            try
            {
                newCertificate = _certificateProvider.RetrieveCaCertificate(controllerUrl, _controllerApi.CoreApi, _secureStorage);

                try
                {
                    // Falls back to the CA certificate the provider already holds when no new one
                    // was retrieved.
                    _controllerApi.CoreApi.Initialize(controllerUrl, newCertificate ?? _certificateProvider.CaCertificate);
                }
                catch (CertificateInvalidException)
                {
                    // The new certificate is discarded, so the caller skips the fingerprint check.
                    // The next CA is tried, and if that migration fails the error is thrown as
                    // actionable; the outer catches do not handle ErrorMessageException, so it
                    // reaches the caller as is.
                    newCertificate = null;

                    if (!_controllerApi.MigrateNextCaCertificate(controllerUrl))
                    {
                        throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, true);
                    }
                }
            }
            catch (ApiVersionIncompatibleException e)
            {
                newCertificate = null;
                Log.Error($"Incompatible API version with controller '{controllerUrl}'. Details: {e.Message}]");
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError, false);
            }
            catch (CertificateInvalidException e)
            {
                // Reached when RetrieveCaCertificate or MigrateNextCaCertificate throws this
                // exception, not when Initialize does, because the inner catch handles that case.
                Log.Error($"SSL certificate of controller '{controllerUrl}' was not accepted even with the next CA. Details: {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, true);
            }
            catch (HttpException e)
            {
                // Statuses below 500 (for example 404) mean the host rejected the request and is
                // reported as not a controller; 5xx statuses are reported as an internal error.
                if (e.StatusCode < 500)
                {
                    Log.Error($"Request to controller '{_controllerUrl}' during provider name retrieval has been rejected with {e.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController, false);
                }

                Log.Error($"Request to controller '{controllerUrl}' during CA certificate retrieval." +
                    $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError, false);
            }
            catch (IOException e)
            {
                Log.Error($"First connection to controller '{controllerUrl}' has failed. Details: {e.Message}");
                throw new ErrorMessageException(e.Message, false); // Not actionable error
            }
        }

        /// <summary>
        /// Tries a lookup by name first, then a fetch by display name; when both return null it
        /// raises InvalidIdentityProvider. Exceptions that are not HTTP exceptions pass through
        /// unchanged.
        /// </summary>
        private IdentityProvider FetchIdentityProvider(string identityProviderName)
        {
            try
            {
                var idp = _controllerApi.FindIdentityProviderByName(identityProviderName);
                if (idp == null)
                {
                    idp = _controllerApi.FetchIdentityProviderByDisplayName(identityProviderName);
                    if (idp == null)
                    {
                        Log.Info("Identity Provider " + identityProviderName + " could not be found.");
                        throw new ErrorMessageException(DisplayMessages.InvalidIdentityProvider, false);
                    }
                }
                return idp;
            }
            catch (HttpException e)
            {
                if (e.StatusCode < 500)
                {
                    Log.Error($"Request to controller '{_controllerUrl}' during provider name retrieval has been rejected with {e.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController, false);
                }

                Log.Error($"Request to controller '{_controllerUrl}' during provider name retrieval." +
                          $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError, false);
            }
        }

        public void Login(LoginData loginData, AuthenticationDisplayMessages displayMessages)
        {
            // Only the URL is checked here, since the other two fields are filled in on the next
            // lines.
            IsOperationValid();
            _identityProvider = loginData.IdentityProvider;
            _deviceInfo = loginData.DeviceInfo;
            Log.Info("Logging in using '" + _identityProvider.Name + "'.");

            try
            {
                // Each step throws on failure, so the entitlement and VPN steps run only after the
                // claims step has succeeded.
                LoginController(loginData, displayMessages);
                RetrieveEntitlementToken(loginData);
                UpdateVpnToken();
                Log.Debug("Successfully retrieved all tokens during login.");
            }
            catch (ErrorMessageException)
            {
                Log.Debug("Failed to login.");
                // ErrorMessageException is already in user-facing form, so it is rethrown with its
                // stack after the tokens are cleared.
                CleanLoginTokens();
                throw;
            }
            catch (ApiVersionIncompatibleException e)
            {
                Log.Error($"Incompatible API version with controller '{_controllerUrl}' on login. Details: {e.Message}]");
                CleanLoginTokens();
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError, false);
            }
            catch (HttpSeeOtherException e)
            {
                Log.Info("Redirection to an external identity provider is received. URL: " + e.Location);
                // The identity provider receives the redirect location before the tokens are
                // cleared and the exception is rethrown to the caller.
                _identityProvider.SeeOther(e.Location);
                CleanLoginTokens();
                throw;
            }
            catch (OnBoardingOtpException)
            {
                Log.Info("Two factor authentication required for on-boarding.");
                // Raised by LoginController on a 412 with OtpRequired. _identityProvider and
                // _deviceInfo stay set, and ValidateOnBoardingOtp needs them.
                CleanLoginTokens();
                throw;
            }
            catch (CertificateInvalidException e)
            {
                Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted. Reason: {e.Message}");
                CleanLoginTokens();
                throw new ErrorMessageException(e.Message, false); // Not actionable error.
            }
        }

        private void LoginController(LoginData loginData, 
                                     AuthenticationDisplayMessages authenticationDisplayMessage)
        {
            Log.Info("Authenticating for the first time. " + loginData.IdentityProvider.Name);

            // Only the certificate provider's login tokens are cleared here; the token provider's
            // claims are left as they are.
            _certificateProvider.CleanLoginTokens();

            try
            {
                var response = _controllerApi.UpdateClaimsToken(loginData.DeviceInfo, loginData.IdentityProvider);
                if (response.PasswordWarning != null)
                {
                    // The list is created lazily, so a LoginData without consumables gets one only
                    // when there is something to add.
                    loginData.Consumables ??= new List<IConsumable>();

                    loginData.Consumables.Add(new PasswordWarningConsumable(response.PasswordWarning.Message,
                        response.PasswordWarning.Expires));
                }
            }
            catch (CertificateInvalidException)
            {
                // The claims request is retried once with the next CA. If migration fails, the
                // original exception is rethrown and Login reports it as not actionable.
                if (!_controllerApi.MigrateNextCaCertificate(_controllerUrl))
                {
                    throw;
                }

                try
                {
                    // The password warning from this retry is not recorded. Exceptions thrown
                    // inside this catch block skip the sibling catches below, so a 401 or 412 here
                    // ends up as InternalError and not as an authentication or OTP error.
                    _controllerApi.UpdateClaimsToken(loginData.DeviceInfo, loginData.IdentityProvider);
                }
                catch (IOException e)
                {
                    Log.Error($"Connection to controller '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                    throw new ErrorMessageException(e.Message, false);
                }
                catch (HttpException e) when (e is not HttpSeeOtherException)
                {
                    Log.Error($"Request to controller '{_controllerUrl}' during login has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
                    throw new ErrorMessageException(DisplayMessages.InternalError, false);
                }
            }
            catch (HttpSeeOtherException)
            {
                // Rethrown explicitly because the general HttpException catch further down would
                // otherwise turn the redirect into InternalError.
                throw;
            }
            catch (HttpNotAcceptableException e)
            {
                // A 406 is treated as an API version mismatch, which Login maps to
                // ApiIncompatibleError.
                throw new ApiVersionIncompatibleException(e.Message, e);
            }
            catch (IOException e)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, false);
            }
            catch (HttpUnauthorizedException)
            {
                Log.Warn($"Authentication to '{_controllerUrl}' failed on first login.");
                Log.Warn(authenticationDisplayMessage.AuthenticationFailed);
                // Authentication failures use the caller's message and are the one case in this
                // method raised as actionable (true).
                throw new ErrorMessageException(authenticationDisplayMessage.AuthenticationFailed, true);
            }
            catch (HttpPreconditionFailedException e)
            {
                // The 412 body is parsed as an on-boarding error. OtpRequired turns it into an
                // OnBoardingOtpException carrying the server's OTP message; otherwise the server
                // message is logged and a generic on-boarding failure is shown.
                var errorContract = Serializer.ToObject<OnBoardingRestErrorContract>(e.Body);
                if (errorContract.OtpRequired)
                {
                    throw new OnBoardingOtpException
                    {
                        OtpMessage = errorContract.OtpMessage
                    };
                }

                Log.Warn($"On-boarding failed on the controller '{_controllerUrl}'. " + errorContract.Message);
                throw new ErrorMessageException(DisplayMessages.OnBoardingFailedError, false);
            }
            catch (HttpException e)
            {
                Log.Error($"Request to controller '{_controllerUrl}' during login has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError, false);
            }
            catch (CryptographicException e)
            {
                throw new ErrorMessageException(e.Message, false);
            }
            catch (ArgumentException e)
            {
                // The argument error text is appended in parentheses so the user can pass it on to
                // an administrator.
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator + " (" + e.Message + ")");
            }
            catch (FormatException e)
            {
                // The full exception is logged, but the user sees only the generic message.
                Log.Error($"JSON parsing error. {e}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator);
            }
        }

        /// <summary>
        /// Requires URL, identity provider and device info. An empty token list counts as a failure
        /// with NoEntitlementToken, and the message of the day is read only when tokens arrived.
        /// </summary>
        public void RetrieveEntitlementToken(LoginData loginData)
        {
            IsOperationValid(true);

            try
            {
                Log.Info("Getting entitlement tokens for the first time.");
                var authorizationData = _controllerApi.UpdateEntitlementTokens();
                if (authorizationData.Tokens.Count > 0)
                {
                    Log.Debug("Successfully retrieved entitlement token(s) during login.");
                    ParseMotd(loginData, authorizationData);
                }
                else
                {
                    Log.Info("No entitlement token could be retrieved during login.");
                    throw new ErrorMessageException(DisplayMessages.NoEntitlementToken, false);
                }
            }
            catch (IOException e)
            {
                Log.Error($"Retrieving new entitlement token from '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, false);
            }
            catch (HttpLicenseException)
            {
                Log.Warn($"The user license limit has been reached on the controller '{_controllerUrl}'.");
                throw new ErrorMessageException(DisplayMessages.LicenseError, false);
            }
            catch (HttpException e)
            {
                Log.Error($"Retrieving entitlement token from controller '{_controllerUrl}' during login has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(e.Message, false); // Not actionable error.
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator);
            }
        }

        /// <summary>
        /// A null or empty message of the day adds nothing; otherwise a full-screen consumable is
        /// appended after any password warning added earlier.
        /// </summary>
        private void ParseMotd(LoginData loginData, AuthorizationData authorizationData)
        {
            if (!string.IsNullOrEmpty(authorizationData.MessageOfTheDay))
            {
                loginData.Consumables ??= new List<IConsumable>();
                loginData.Consumables.Add(MotdConsumable.GetFullScreen(authorizationData.MessageOfTheDay));
            }
        }

        private void UpdateVpnToken()
        {
            IsOperationValid(true);

            try
            {
                Log.Info("Updating vpn certificate.");
                // A false result is handled like an error and shown as LoginFailed, so Login fails
                // and clears its tokens.
                if (_controllerApi.UpdateVpnCertificate(_controllerUrl))
                {
                    Log.Debug("Successfully retrieved vpn certificate during login.");
                }
                else
                {
                    Log.Info("Vpn certificate could not be retreived during login.");
                    throw new ErrorMessageException(DisplayMessages.LoginFailed, false);
                }
            }
            catch (IOException e)
            {
                Log.Error($"Retrieving vpn certificate from controller '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, false);
            }
            catch (HttpException e)
            {
                Log.Error($"Retrieving vpn certificate from controller '{_controllerUrl}' during login has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(e.Message, false); // Not actionable error.
            }
        }

        public void ValidateOnBoardingOtp(IOtpSeed seed, string otp, ref bool canceled)
        {
            IsOperationValid(true);
            Log.Info("Sending on-boarding OTP to controller.");

            try
            {
                // For a push OTP that asks for the password, the stored credential password
                // replaces the otp argument; with other providers the argument is sent as given.
                if (seed is PushOtp pushOtp &&
                    pushOtp.SendPassword &&
                    _identityProvider is CredentialProvider credentialProvider)
                {
                    otp = credentialProvider.Credentials.Password;
                }

                // State is set only for RadiusChallenge and the timeout only for
                // OtpSeedWithTimeout; otherwise they are null and 0.
                var state = (seed as RadiusChallenge)?.State;
                var timeout = (seed as OtpSeedWithTimeout)?.Timeout ?? 0;
                var response = _controllerApi.CoreApi.OnBoardWithOtp(_identityProvider, _deviceInfo, otp, state, timeout);
                // The cookie key is built after the request from the current CA certificate,
                // identity provider and device info, and it may be null.
                var distinguishedOnBoardingCookieKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(_certificateProvider.CaCertificate, _identityProvider, _deviceInfo, true);

                // When the user canceled and a key exists, only the on-boarding cookie is kept.
                // When canceled but no key exists, the response is still handled as a full
                // authentication. The method reads canceled and never changes it.
                if (canceled && distinguishedOnBoardingCookieKey != null)
                {
                    Log.Info("On-boarding with OTP succeeded but the user had canceled the OTP. Discarding the authentication response but storing the on-boarding cookie.");
                    _secureStorage.StoreOnBoardingCookie(distinguishedOnBoardingCookieKey, response.OnBoardingCookie);
                }
                else
                {
                    Log.Info("Successfully on-boarded with OTP.");
                    _controllerApi.HandlePostAuthentication(response, distinguishedOnBoardingCookieKey);
                }
            }
            catch (IOException e)
            {
                Log.Error("Connection to controller during on-boarding OTP authentication has failed. Reason: " + e.Message);
                throw new ErrorMessageException(e.Message, false);
            }
            catch (HttpException e) when (e is not HttpPreconditionFailedException)
            {
                // HttpPreconditionFailedException is excluded by the filter above, so it reaches
                // the caller unchanged. Only a 401 body is parsed for a server message; for other
                // statuses errorBody stays null.
                string errorBody = null;

                if (e.StatusCode == 401)
                {
                    errorBody = Serializer.ToObject<ControllerErrorContract>(e.Body).Message;
                }

                // A RADIUS challenge with a non-empty state answered with 401 or 500 raises
                // RadiusReinitializeException instead. For 500 it carries a null body.
                if (!string.IsNullOrEmpty((seed as RadiusChallenge)?.State))
                {
                    if (e.StatusCode == 401 || e.StatusCode == 500)
                    {
                        throw new RadiusReinitializeException(e, errorBody);
                    }
                }

                Log.Error($"Request to controller during on-boarding OTP authentication has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");

                // The message depends on whether the seed is push or FIDO2 and whether the status
                // counts as invalid input; the same flag also sets the exception's third argument.
                var isHttpUserError = HttpResponseCode.IsHttpErrorInvalidInput(e.StatusCode);
                throw new ErrorMessageException(ControllerOtp.GetOtpErrorMessage(seed is PushOtp, seed is FIDO2Otp, isHttpUserError), errorBody, isHttpUserError);
            }
            catch (ArgumentException e)
            {
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator + " (" + e.Message + ")");
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator);
            }
        }

        public IOtpSeed InitializeOnBoardingOtpSeed()
        {
            // No IsOperationValid check is made, so before Login the identity provider and device
            // info passed on may be null.
            return _controllerApi.InitializeOnBoardingOtpSeed(_controllerUrl, _deviceInfo, _identityProvider);
        }

        public void StoreClientCertificate()
        {
	        _certificateProvider.StoreClientCertificate(_controllerUrl);
        }

        public void CleanUp()
        {
            // Tokens are cleared before the fields are nulled. Afterwards IsControllerInitialized
            // returns false and the login steps throw InvalidOperationException until
            // InitializeController and Login run again.
            CleanLoginTokens();
            _controllerUrl = null;
            _identityProvider = null;
            _deviceInfo = null;
            _controllerApi.CleanUp();
        }
    }
    #endregion
}
