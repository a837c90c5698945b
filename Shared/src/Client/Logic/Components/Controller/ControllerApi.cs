/*
 * Handles the client side of talking to the controller, with the HTTP work delegated to a
 * ControllerCoreApi. It reads and writes on-boarding cookies and certificates in secure storage,
 * and stores received claims and entitlement tokens in the token provider. It also keeps the DNS,
 * FIPS and inactivity settings from the last authentication and raises events when DNS or FIPS
 * settings change. UpdateClaimsToken authenticates and passes the response to
 * HandlePostAuthentication, which stores the claims token that UpdateEntitlementTokens,
 * UpdateVpnCertificate and the OTP and password methods then send or check. The OTP and password
 * methods swap the current claims token for a new one and turn I/O and HTTP failures into
 * user-facing messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Extensions;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Utility.Json;
using CC = Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.Controller
{
    public class ControllerApi : IRemedyActionHandler
    {
        /// <summary>
        /// Holds on-boarding cookies under ControllerOnBoarding keys, client certificates, and the
        /// CA certificates per controller host that MigrateNextCaCertificate steps through.
        /// </summary>
        private readonly ISecureStorage _secureStorage;
        private readonly ICertificateProvider _certificateProvider;
        /// <summary>
        /// Each successful claims-producing call in this class overwrites ClaimsToken here, and
        /// later calls send that token back to the controller.
        /// </summary>
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;

        public bool IsInitialized => CoreApi.IsInitialized;

        public ControllerCoreApi CoreApi { get; }

        /// <summary>
        /// These three values are set only from an authentication response in
        /// HandlePostAuthentication; CleanUp resets DNS and FIPS but leaves
        /// InactivityTimeoutMinutes at its last value.
        /// </summary>
        public bool FipsEnabled { get; private set; }
        public DnsSettings DnsSettings { get; private set; }
        public int InactivityTimeoutMinutes { get; private set; }

        public event FipsEnabledConfigUpdated OnFipsEnabledChanged;
        public event DnsSettingsChanged OnDnsSettingsChanged;

        public ControllerApi(ISecureStorage secureStorage, ICertificateProvider certificateProvider,
            ITokenProvider tokenProvider, IUntrustedClaimsHandler untrustedClaimsHandler, int connectionTimeout)
        {
            // Only the timeout is known here; the controller URL and CA certificate reach CoreApi
            // later through ReinitializeFetcher or MigrateNextCaCertificate.
            CoreApi = new ControllerCoreApi(connectionTimeout);
            _secureStorage = secureStorage;
            _certificateProvider = certificateProvider;
            _tokenProvider = tokenProvider;
            _untrustedClaimsHandler = untrustedClaimsHandler;
        }

        /// <summary>
        /// Resets DNS and FIPS state without raising their events, so the next
        /// HandlePostAuthentication compares against the defaults and raises them again for any
        /// non-default settings.
        /// </summary>
        public void CleanUp()
        {
            CoreApi.CleanUp();
            _untrustedClaimsHandler.CleanUp();
            DnsSettings = default(DnsSettings);
            FipsEnabled = false;
        }

        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion)
        {
            // Uses whatever CA certificate the provider holds now, so a certificate switched by
            // MigrateNextCaCertificate is used by later reinitializations.
            CoreApi.ReinitializeFetcher(controllerUrl, apiVersion, _certificateProvider.CaCertificate);
        }

        public IdentityProvider FindIdentityProviderByName(string name)
        {
            // Searches the provider list from CoreApi with an exact, case-sensitive name match and
            // returns null when nothing matches, unlike the two Fetch methods below, which each go
            // to CoreApi with the name or id.
            return CoreApi.GetProviderNames().Find(idp => idp.Name == name);
        }

        public IdentityProvider FetchIdentityProviderByDisplayName(string name)
        {
            return CoreApi.GetIdentityProviderByName(name);
        }

        public IdentityProvider FetchIdentityProviderById(Guid id)
        {
            return CoreApi.GetIdentityProviderById(id);
        }

        /// <summary>
        /// Tries to get a new claims token with an AUP accepted state from the controller.
        /// </summary>
        /// <returns>
        /// Returns the result of the post-authentication handling.
        /// </returns>
        public PostAuthenticationResponse UpdateClaimsToken(DeviceInfo deviceInfo, IdentityProvider provider)
        {
            Log.Info("Retrieving claims token.");

            var caCertificate = _certificateProvider.CaCertificate;
            // The final argument selects the new key format. A null key skips the cookie lookup
            // entirely and also stops HandlePostAuthentication from storing a returned cookie.
            var onBoardingKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(caCertificate, provider, deviceInfo, true);

            string onBoardingCookie = null;
            if (onBoardingKey != null)
            {
                Log.Info($"Fetching on-boarding cookie for '{onBoardingKey}' from secure storage.");
                // 1. Try new cookie format.
                onBoardingCookie = _secureStorage.FetchOnBoardingCookie(onBoardingKey);
                if (string.IsNullOrEmpty(onBoardingCookie))
                {
                    // 2. Try fetching the cookie with the old format to check migration.
                    var migratedKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(caCertificate, provider, deviceInfo, false);
                    onBoardingCookie = _secureStorage.FetchOnBoardingCookie(migratedKey);
                    if (!string.IsNullOrEmpty(onBoardingCookie))
                    {
                        Log.Info($"Found on-boarding cookie with old format. Migrate to new format.");
                        // 3. Store cookie with new format
                        _secureStorage.StoreOnBoardingCookie(onBoardingKey, onBoardingCookie);
                    }
                    else
                    {
                        Log.Info($"No on-boarding cookie found.");
                        // Turns an empty string from storage into null, so GetClaimsToken gets
                        // either a real cookie or null.
                        onBoardingCookie = null;
                    }
                }
                else
                {
                    Log.Info($"On-boarding cookie available for '{onBoardingKey}'.");
                }
            }

            // Sends the current claims token together with the cookie; on a first login the
            // provider's token may still be null.
            var authenticationResponse = CoreApi.GetClaimsToken(provider, deviceInfo, _tokenProvider.ClaimsToken, onBoardingCookie);
            var postAuthenticationResponse = HandlePostAuthentication(authenticationResponse, onBoardingKey);

            // Reached only when authentication and post-processing return normally, so an
            // exception leaves the provider's token in place.
            provider.DiscardToken();

            return postAuthenticationResponse;
        }

        /// <summary>
        /// Tries to update all entitlement tokens from the controller using the current claims and untrusted claims token.
        /// </summary>
        /// <returns>
        /// Returns the authorization data received from the controller.
        /// </returns>
        public AuthorizationData UpdateEntitlementTokens()
        {
            Log.Info("Retrieving entitlement tokens.");

            var authorizationData = CoreApi.Authorize(_tokenProvider.ClaimsToken, _untrustedClaimsHandler.UntrustedClaimsToken);
            // With zero tokens the previous AuthorizationData stays in the provider, but the new,
            // empty result is still returned to the caller.
            if (authorizationData.Tokens.Count > 0)
            {
                Log.Info($"{authorizationData.Tokens.Count} new entitlement token(s) retrieved.");
                foreach (var siteEntitlement in authorizationData.SiteEntitlements)
                {
                    Log.Info($"Entitlements for '{siteEntitlement.Name}': {string.Join(", ", siteEntitlement.Entitlements.Select(e => e.Name))}");
                }
                _tokenProvider.AuthorizationData = authorizationData;
            }

            return authorizationData;
        }

        /// <summary>
        /// Retrieves or updates the vpn certificate from the secure storage.
        /// If the certificate does not exist in the secure storage a new certificate will be requested
        /// from the controller.
        /// </summary>
        /// <param name="controllerUrl">Url of the controller.</param>
        /// <returns>Returns true if the certificate exists or has been successfully retrieved from the controller.</returns>
        public bool UpdateVpnCertificate(ControllerUrl controllerUrl)
        {
            Log.Info("Retrieving VPN certificate.");

            // A missing claims token or an empty distinguished name marks the claims token as
            // expired and returns false without contacting the controller, because the certificate
            // name needs that name.
            if (string.IsNullOrEmpty(_tokenProvider.ClaimsToken?.Info.DistinguishedName))
            {
                _tokenProvider.ClaimsTokenValidity = Provider.Interfaces.TokenValidity.Expired;
                return false;
            }

            if (!RetrieveVpnCertificate(controllerUrl))
            {
                Log.Warn("[InternalProcess: RetrieveVpnCertificate failed]");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Relies on UpdateVpnCertificate's check above; for distinguished name "cn=a" and host "h"
        /// the certificate is looked up and stored as "cn=a@h".
        /// </summary>
        private bool RetrieveVpnCertificate(ControllerUrl controllerUrl)
        {
            // Distinguished name must be present, otherwise certificate can not be downloaded.
            string distinguishedName = _tokenProvider.ClaimsToken.Info.DistinguishedName;

            string certificateName =
                ControllerCertificate.CreateCertificateStorageName(controllerUrl, distinguishedName);

            return _certificateProvider.RetrieveVpnCertificate(CoreApi, _tokenProvider.ClaimsToken, _secureStorage,
                certificateName);
        }

        /// <summary>
        /// Shared by UpdateClaimsToken and any other caller holding an authentication response. It
        /// stores the cookie, then the claims token, then updates DNS and FIPS, which may raise
        /// events synchronously, and finally starts the device claims update.
        /// </summary>
        public PostAuthenticationResponse HandlePostAuthentication(AuthenticationResponse authenticationResponse, string onBoardingKey)
        {
            var postAuthenticationResponse = new PostAuthenticationResponse();

            // A new cookie is stored only when the caller also supplied a key to store it under;
            // otherwise it is dropped.
            if (authenticationResponse.OnBoardingCookie != null && onBoardingKey != null)
            {
                Log.Info("A new on-boarding cookie received, storing");
                _secureStorage.StoreOnBoardingCookie(onBoardingKey, authenticationResponse.OnBoardingCookie);
            }

            if (authenticationResponse.PasswordWarning != null)
            {
                Log.Info("Password expiration warning received.");
                postAuthenticationResponse.PasswordWarning = authenticationResponse.PasswordWarning;
            }

            // Reads ClaimsToken.Info from the response, so the response must carry a claims token;
            // an exception here happens before any of the state below is changed.
            Log.Info(
                $"Authentication succeeded. Claims Token: [{authenticationResponse.ClaimsToken.Info}], " +
                $"On-demand Claims: [{authenticationResponse.OnDemandClaims.ToArrayString()}], " +
                $"Device Scripts: [{authenticationResponse.DeviceScriptChecksums.ToArrayString()}]");
            _tokenProvider.ClaimsToken = authenticationResponse.ClaimsToken;
            UpdateDnsSettings(authenticationResponse);
            UpdateFipsSettings(authenticationResponse.FipsEnabled);
            InactivityTimeoutMinutes = authenticationResponse.InactivityTimeoutMinutes;

            // The callback lets the claims handler choose which scripts to fetch, and CoreApi
            // downloads them with the newly issued claims token.
            _untrustedClaimsHandler.RunDeviceClaimsUpdate(authenticationResponse.OnDemandClaims,
                authenticationResponse.DeviceScriptChecksums, scriptsToDownload =>
                    CoreApi.DownloadScripts(authenticationResponse.ClaimsToken, scriptsToDownload));

            return postAuthenticationResponse;
        }

        /// <summary>
        /// Switches to the next stored CA certificate for the host after the controller's TLS
        /// certificate was rejected. It returns false and clears the forced-update flag when none
        /// is left.
        /// </summary>
        public bool MigrateNextCaCertificate(ControllerUrl controllerUrl)
        {
            Log.Info(
                $"SSL certificate of controller '{controllerUrl.Url.Host}' was not accepted. Trying the next CA certificate stored in the system.");

            var caCertificate = _secureStorage.FetchNextCaCertificate(controllerUrl.Url.Host);
            if (caCertificate == null)
            {
                // Reset update
                _certificateProvider.CertificationForceUpdate =
                    Provider.Interfaces.CertificationForceUpdate.NoUpdate;

                Log.Info("No next CA certificate found.");
                return false;
            }

            // CoreApi is reinitialized with the candidate certificate before storage is migrated;
            // any exception from Initialize leaves storage and the provider on the old
            // certificate.
            CoreApi.Initialize(controllerUrl, caCertificate);
            Log.Info("Next CA certificate is in use. Migrating storage.");

            // The old prefix must be computed before the provider's CaCertificate is replaced on
            // the next lines, or both prefixes would come from the new certificate.
            var oldCertificatePrefix = ControllerOnBoarding.GetOnBoardingPrefix(_certificateProvider.CaCertificate);
            var newCertificatePrefix = ControllerOnBoarding.GetOnBoardingPrefix(caCertificate);
            _secureStorage.MigrateNextCaCertificate(controllerUrl.Url.Host, oldCertificatePrefix, newCertificatePrefix);
            _certificateProvider.CaCertificate = caCertificate;

            // Inform to update VPN certificate
            _certificateProvider.CertificationForceUpdate =
                Provider.Interfaces.CertificationForceUpdate.VpnCert;

            return true;
        }

        /// <summary>
        /// Returns true only for a non-null seed. I/O and HTTP failures are logged and give false
        /// with a null seed, while other exception types propagate. The password is sent only when
        /// the provider is a CredentialProvider, and null otherwise.
        /// </summary>
        public bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId, out IOtpSeed otpSeed)
        {
            Log.Info($"Initializing OTP seed for {providerId}");
            otpSeed = null;

            try
            {
                otpSeed = CoreApi.InitializeOtpSeed(_tokenProvider.ClaimsToken, providerId,
                    (identityProvider as CredentialProvider)?.Credentials.Password);
                if (otpSeed != null)
                {
                    return true;
                }
            }
            catch (IOException e)
            {
                Log.Error($"Connection to controller during OTP seed initialization has failed. Reason: { e.Message}");
            }
            catch (HttpException e)
            {
                Log.Error(
                    $"Request to controller during OTP initialization has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// Unlike InitializeOtpSeed, failures here are rethrown as ErrorMessageException: an I/O
        /// failure keeps its own message, while an HTTP rejection shows only the generic internal
        /// error.
        /// </summary>
        public IOtpSeed InitializeOnBoardingOtpSeed(ControllerUrl controllerUrl, DeviceInfo deviceInfo, IdentityProvider provider)
        {
            Log.Info("Initializing on-boarding OTP seed.");

            try
            {
                return CoreApi.InitializeOnBoardingOtpSeed(provider, deviceInfo);
            }
            catch (IOException e)
            {
                Log.Error($"Connection to controller '{controllerUrl}' during on-boarding OTP seed initialization has failed. Reason: {e.Message}");
                throw new ErrorMessageException(e.Message, false);
            }
            catch (HttpException e)
            {
                Log.Error($"Request to controller '{controllerUrl}' during on-boarding OTP initialization has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError, false);
            }
        }

        /// <summary>
        /// Throws ErrorMessageException for every failure and returns normally only when a token
        /// was stored or the user canceled. Canceled is read after the request returns, so a cancel
        /// during the call throws away a valid token.
        /// </summary>
        public void ValidateOtp(IdentityProvider identityProvider, OtpRequestInformation info, ref bool canceled)
        {
            Log.Info($"Sending OTP pin to controller. {info}");

            if (!CoreApi.IsInitialized)
            {
                throw new ErrorMessageException(DisplayMessages.ControllerConnectionError, false);
            }

            if (info.SendPassword)
            {
                // For password-based steps, the credential password replaces the typed OTP, which
                // becomes null if the provider holds no credentials.
                info.Otp = (identityProvider as CredentialProvider)?.Credentials.Password;
            }

            try
            {
                var claimsToken = CoreApi.GetOtpAuthenticationClaimsToken(_tokenProvider.ClaimsToken, info);


                if (canceled)
                {
                    Log.Info("Successfully got a new claims token with OTP for " + info.RemedyProperties.ClaimSuffix + " but the OTP was canceled by user, so discarding it.");
                    return;
                }

                if (claimsToken != null)
                {
                    Log.Info("Successfully got a new claims token with OTP for " + info.RemedyProperties.ClaimSuffix + ".");
                    _tokenProvider.ClaimsToken = claimsToken;
                    return;
                }

                // A successful HTTP call that yields no token still counts as a failure.
                throw new ErrorMessageException(DisplayMessages.InternalError, false);

            }
            catch (IOException ioe)
            {
                Log.Error("Connection to controller during OTP authentication has failed. Reason: " + ioe.Message);
                throw new ErrorMessageException(ioe.Message, false);
            }
            catch (HttpException httpException)
            {
                string responseMessage = null;

                // Only a 401 body is parsed into ControllerErrorContract for a server message;
                // other status codes leave responseMessage null.
                if (httpException.StatusCode == (int)HttpStatusCode.Unauthorized)
                {
                    responseMessage = Serializer.ToObject<CC.Error.ControllerErrorContract>(httpException.Body).Message;
                }

                // With a RADIUS challenge state in progress, a 401 or 500 restarts authentication
                // through RadiusReinitializeException instead of reporting an error, so nothing is
                // logged for this case.
                if (info.State != null &&
                   (httpException.StatusCode == (int)HttpStatusCode.Unauthorized || httpException.StatusCode == (int)HttpStatusCode.InternalServerError))
                {
                    // Failed to react the state (RADIUS Access-Challenge).
                    // Exception restarts the authentication but with the corrected OTP.
                    throw new RadiusReinitializeException(httpException, responseMessage);
                }

                Log.Error("Request to controller during OTP authentication has been rejected. " +
                          $"Reason: (HTTP {httpException.StatusCode}) {httpException.Message}");

                // Do not cancel the Auth process in the case of invalid input so the user can re-enter the pin
                var invalidInput = HttpResponseCode.IsHttpErrorInvalidInput(httpException.StatusCode);

                // The message depends on push, FIDO2 and invalid-input flags. The invalid-input
                // flag is passed as the last argument so the user can retry instead of the flow
                // being canceled.
                throw new ErrorMessageException(ControllerOtp.GetOtpErrorMessage(info.Push, info.FIDO2, invalidInput),
                    responseMessage,
                    invalidInput);
            }
        }

        /// <summary>
        /// Password counterpart of ValidateOtp that never throws for I/O or HTTP failures: it
        /// returns false and gives the user-facing text through errorMessage. On success it
        /// replaces the stored claims token.
        /// </summary>
        public bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage)
        {
            Log.Info($"Sending Password to controller. {info}]");
            errorMessage = null;

            if (!CoreApi.IsInitialized)
            {
                errorMessage = new ErrorMessage(DisplayMessages.ControllerConnectionError);
                return false;
            }

            try
            {
                var claimsToken = CoreApi.GetEnterPasswordClaimsToken(_tokenProvider.ClaimsToken, info);

                if (claimsToken != null)
                {
                    Log.Info("Successfully got a new claims token with Password for " + info.RemedyProperties.ClaimSuffix + ".");
                    _tokenProvider.ClaimsToken = claimsToken;
                    return true;
                }

                errorMessage = new ErrorMessage(DisplayMessages.InternalError);
            }
            catch (HttpException httpException)
            {
                Log.Error("Request to controller during Password authentication has been rejected. " +
                          $"Reason: (HTTP {httpException.StatusCode}) {httpException.Message}");
                var message = DisplayMessages.InternalError;
                // Invalid-input statuses choose a message by what was sent: the SAML message if a
                // SAML token is present, else the certificate message if signed data is present,
                // else an invalid-password message; all other statuses give the internal error.
                if (HttpResponseCode.IsHttpErrorInvalidInput(httpException.StatusCode))
                {
                    if (!string.IsNullOrEmpty(info.SamlToken))
                    {
                        message = DisplayMessages.SamlFailed;
                    }
                    else if (info.SignedData != null)
                    {
                        message = DisplayMessages.CertificateFailed;
                    }
                    else
                    {
                        message = DisplayMessages.InvalidPassword;
                    }
                }

                errorMessage = new ErrorMessage(message);
            }
            catch (IOException ioe)
            {
                Log.Error("Connection to controller during Password authentication has failed. Reason: " +
                          ioe.Message);
                errorMessage = new ErrorMessage(ioe.Message);
            }

            return false;
        }

        private void UpdateDnsSettings(AuthenticationResponse authenticationResponse)
        {
            // DNS servers, search domains and the local-request blocking flag are compared as one
            // unit; the event fires only when the combined settings differ from the stored ones.
            var newSettings = new DnsSettings(authenticationResponse.DnsServers,
                authenticationResponse.DnsSearchDomains, authenticationResponse.BlockLocalDnsRequests);

            if (!DnsSettings.Equals(newSettings))
            {
                DnsSettings = newSettings;
                OnDnsSettingsChanged?.Invoke();
            }
        }

        private void UpdateFipsSettings(bool fipsEnabled)
        {
            Log.Debug(fipsEnabled.ToString());
            // Subscribers are notified with the new value only when the flag actually changes, so
            // repeated authentications with the same setting raise no event.
            if (FipsEnabled != fipsEnabled)
            {
                FipsEnabled = fipsEnabled;
                OnFipsEnabledChanged?.Invoke(fipsEnabled);
            }
        }
    }
}
