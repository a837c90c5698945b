/*
 * Runs the client's periodic work against a controller: initializing the API client, refreshing or
 * replacing the claims token, fetching entitlement tokens, checking for the next CA certificate
 * and updating the VPN certificate. Process gates each tick with a backoff timeout and turns
 * caught failures into log entries, CA fallback switches or logout events. InternalProcess
 * advances a private TokenUpdateStatus state machine in a fixed order, so a step that sets a later
 * status can run in the same call. The validities held by the token provider and the certificate
 * provider's force-update flag decide which steps run, and the error handling here also changes
 * them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Http.Exceptions;
using Shared.Openssl.Exceptions;

#pragma warning disable 436

namespace Shared.Client.Logic.Components.Controller
{
    public class ControllerLogic
    {
        /// <summary>
        /// Retry budget for IO or HTTP failures while a token is already expired; every success and
        /// every 401 response resets it to this value.
        /// </summary>
        private const int MaxTokenUpdateRetries = 5;

        private readonly Types.ControllerUrl _controllerUrl;
        private readonly IdentityProvider _identityProvider;
        /// <summary>
        /// Not initialized, so it starts as NoUpdate, the enum's first member.
        /// </summary>
        private TokenUpdateStatus _tokenUpdateStatus;

        private readonly ActionCenter _actionCenter;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly Timeout _controllerTimeout;
        private readonly DeviceInfo _deviceInfo;
        private readonly ControllerApi _controllerApi;
        private readonly bool _isService;
        /// <summary>
        /// While non-null, an interactive renewal is in progress, and InternalProcess will not
        /// start another; it is cleaned up and cleared after a successful claims token update.
        /// </summary>
        private ProviderHandler _renewTokenProviderHandler;
        private int _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
        /// <summary>
        /// Starts true so the first tick with an initialized API and a claims token fetches the
        /// next CA certificate; each successful claims token update sets it true again.
        /// </summary>
        private bool _checkNextCaCertificate = true;

        public event Ui.Interfaces.LogoutDelegate OnLogout;

        public ControllerLogic(bool isService, Types.ControllerUrl controllerUrl, IdentityProvider identityProvider,
            ControllerApi controllerApi, DeviceInfo deviceInfo, ActionCenter actionCenter,
            ProviderHandlerFactory providerHandlerFactory, ITokenProvider tokenProvider,
            ICertificateProvider certificateProvider)
        {
            _isService = isService;
            _controllerUrl = controllerUrl;
            _identityProvider = identityProvider;
            _controllerApi = controllerApi;
            _actionCenter = actionCenter;
            _providerHandlerFactory = providerHandlerFactory;
            _tokenProvider = tokenProvider;
            _deviceInfo = deviceInfo;

            Status = LogicStatus.Working;

            // Both validities start as Valid, so InternalProcess schedules no token work until
            // they are changed elsewhere or by the error handling below.
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Valid;
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Valid;

            _controllerTimeout = TimeoutSettings.CreateBackoffTimeout();
            _certificateProvider = certificateProvider;
        }

        public LogicStatus Status { get; private set; }

        public Contracts.PasswordWarningContract PasswordWarning { get; private set; }

        public void ClearPasswordWarning()
        {
            PasswordWarning = null;
        }

        public void Dispose()
        {
            _renewTokenProviderHandler?.CleanUp();
            _controllerApi.CleanUp();
        }

        public void Process(Time currentTime)
        {
            Status = LogicStatus.Working;

            // Avoid swamping the controller
            if (!_controllerTimeout.HasTimedOut(currentTime))
            {
                return;
            }

            try
            {
                // The timeout is activated before the work, so a pass that throws still waits out
                // the backoff; only a pass that completes sets the behavior Inactive and Status
                // Idle, and after any caught failure Status stays Working.
                _controllerTimeout.ActivateTimeout(currentTime);
                InternalProcess(_controllerUrl, _identityProvider);
                _controllerTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;
                Status = LogicStatus.Idle;
            }
            catch (CertificateInvalidException ex)
            {
                // Alternates CA handling on each rejected certificate: a first failure sets
                // NextCaCert, so the next pass tries migrating to the next CA; a failure while on
                // NextCaCert drops back to NoUpdate and the old CA.
                if (_certificateProvider.CertificationForceUpdate == CertificationForceUpdate.NextCaCert)
                {
                    Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted with next CA. Will try with the old CA. Reason: {ex.Message}");
                    _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NoUpdate;
                }
                else
                {
                    Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted. Will check next CA certificate. Reason: {ex.Message}");
                    _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
                }
            }
            catch (HttpNotAcceptableException ex)
            {
                // HTTP 406 is not swallowed: it is rethrown to the caller as an API version
                // incompatibility, with the original as inner exception.
                throw new ApiVersionIncompatibleException(ex.Message, ex);
            }
            catch (HttpPreconditionFailedException)
            {
                // HTTP 412 logs the user out with the on-boarding message instead of retrying.
                Log.Info($"On-boarding failure during claims token renewal at '{_controllerUrl}'. Will logout.");
                OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.OnBoardingRequired));
            }
            catch (HttpInternalServerError ex)
            {
                Log.Error($"Internal Server Error (HTTP 500) received from controller '{_controllerUrl}'. Message: {ex.Message}");
            }
            catch (HttpException ex)
            {
                Log.Error($"Request to controller '{_controllerUrl}' has been rejected. Reason: {ex.Message}");
            }
            catch (IOException ex)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' has failed. Reason: {ex.Message}");
            }
            catch (FormatException ex)
            {
                Log.Error($"JSON parsing error. {ex}");
            }
        }

        /// <summary>
        /// Creates a fresh provider handler and asks it to renew; the callback copies the handler's
        /// provider settings back and sets UpdateClaimsToken, so a later InternalProcess performs
        /// the actual claims token request.
        /// </summary>
        private void StartTokenRenewal(int timeLeft)
        {
            _renewTokenProviderHandler = _providerHandlerFactory.CreateProviderHandler(_actionCenter, _identityProvider);
            _renewTokenProviderHandler.RenewToken(timeLeft, () =>
                {
                    _identityProvider.CopySettings(_renewTokenProviderHandler.Provider);
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
            );
            // With AutoSaml on and a provider that is not a CredentialProvider, RenewToken is
            // called a second time on the same handler with its last argument set to false and the
            // same callback.
            if (_actionCenter.AppSettings.AutoSaml && !(_identityProvider is CredentialProvider))
            {
                _renewTokenProviderHandler.RenewToken(timeLeft, () =>
                {
                    _identityProvider.CopySettings(_renewTokenProviderHandler.Provider);
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }, false);
            }
        }

        /// <summary>
        /// Each step checks a condition, and the order matters: certificate migration, then
        /// scheduling of the next token step, then initialization (which ends the pass), refresh,
        /// claims update, entitlement update, next CA check and VPN update.
        /// </summary>
        private void InternalProcess(Types.ControllerUrl controllerUrl, IdentityProvider selectedProvider)
        {
            if (_certificateProvider.CertificationForceUpdate == CertificationForceUpdate.NextCaCert)
            {
                // A successful migration to the next CA marks the claims token Expired, so it is
                // requested again.
                if (_controllerApi.MigrateNextCaCertificate(controllerUrl))
                {
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                }
            }

            // The renewal starts only when no handler exists; status becomes TokenRenewalOngoing,
            // which no Should* check matches, so no token step runs until the handler's callback
            // sets UpdateClaimsToken.
            if (_tokenUpdateStatus == TokenUpdateStatus.StartTokenRenewal && _renewTokenProviderHandler == null)
            {
                _tokenUpdateStatus = TokenUpdateStatus.TokenRenewalOngoing;
                // Reads ClaimsToken.Info, so a claims token must already exist whenever
                // interactive renewal is scheduled.
                var timeLeft = _tokenProvider.GetRevocationTime(_tokenProvider.ClaimsToken.Info.TokenId);
                StartTokenRenewal(timeLeft);
            }

            // Only a NoUpdate state is replaced, so a step already in progress is never
            // overwritten. NeedsRefresh leads to a refresh; a provider needing UI action leads to
            // interactive renewal, which starts on the next pass because the check above has
            // already run; anything else leads to a direct update.
            if (_tokenProvider.ClaimsTokenValidity != TokenValidity.Valid && _tokenUpdateStatus == TokenUpdateStatus.NoUpdate)
            {
                if (_tokenProvider.ClaimsTokenValidity == TokenValidity.NeedsRefresh)
                {
                    _tokenUpdateStatus = TokenUpdateStatus.RefreshClaimsToken;
                }
                else if (selectedProvider.RequireUiAction)
                {
                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;
                }
                else
                {
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
            }

            // Entitlements are scheduled only when the claims token side has nothing pending.
            if (_tokenProvider.EntitlementTokensValidity != TokenValidity.Valid &&
                _tokenUpdateStatus == TokenUpdateStatus.NoUpdate)
            {
                _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
            }

            // Initialization ends the pass, so any scheduled token step waits for the next tick.
            if (ShouldInitialize())
            {
                Log.Info("Initializing controller client.");
                _controllerApi.ReinitializeFetcher(_controllerUrl, 4);
                return;
            }
            else if (ShouldRefreshClaimsToken(_identityProvider))
            {
                Log.Info("Refreshing claims token.");
                try
                {
                    // Each failure below marks the token Expired and falls back to a full update,
                    // which ShouldUpdateClaimsToken then runs in this same pass.
                    var updatedClaimsToken = _controllerApi.CoreApi.RefreshClaimsToken(_tokenProvider.ClaimsToken);
                    Log.Info($"Refresh succeeded. Claims Token: [{updatedClaimsToken.Info}]");
                    _tokenProvider.ClaimsToken = updatedClaimsToken;
                    _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
                }
                catch (HttpNotFoundException)
                {
                    Log.Info("Controller doesn't support claims token refresh. Will get a new one.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (HttpUnauthorizedException)
                {
                    Log.Info("Controller didn't accept the claims token either. Will get a new one.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (HttpException ex)
                {
                    Log.Warn("Unexpected HTTP response from the controller while refreshing the claims token. Reason: " + ex.Message);
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
            }

            if (ShouldUpdateClaimsToken(_identityProvider))
            {
                try
                {
                    // On success, retries reset, the status moves to UpdateEntitlement so
                    // entitlements are fetched in this pass, the next CA check is armed again and
                    // any renewal handler is disposed.
                    var authenticationResponse = _controllerApi.UpdateClaimsToken(_deviceInfo, selectedProvider);
                    PasswordWarning = authenticationResponse.PasswordWarning;
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
                    _checkNextCaCertificate = true;

                    _renewTokenProviderHandler?.CleanUp();
                    _renewTokenProviderHandler = null;
                }
                catch (HttpUnauthorizedException)
                {
                    // A 401 resets the retry budget and schedules interactive renewal for the next
                    // pass; an open handler shows the provider's failure message.
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;

                    Log.Warn($"Authentication to '{controllerUrl}' failed while renewing claims token. Prompting user to re-authenticate.");
                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;
                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(_identityProvider.AuthenticationFailureMessage));
                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException logs the user out with an administrator message and
                    // skips all later steps.
                    Log.Warn("Claims token update failed. " + ex.Message);
                    OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.PleaseContactYourAdministrator + " (" + ex.Message + ")"));
                    return;
                }
                catch (Exception ex) when (ex is CryptographicException || ex is HttpSeeOtherException)
                {
                    // Redirect due to SAML authentication is currently uncatchable if authentication is required again => re-open SAML modal
                    Log.Info($"Authentication to '{controllerUrl}' has been redirected to an external SAML provider while renewing claims token. Prompting user to re-authenticate.");
                    // The status moves to StartTokenRenewal, so the next pass opens a new renewal;
                    // the exception message goes to any open handler.
                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;
                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(ex.Message));
                }
                catch (Exception ex) when (!_isService && _tokenProvider.ClaimsTokenValidity == TokenValidity.Expired && (ex is IOException || ex is HttpException))
                {
                    // Example: starting from 5, the fifth consecutive failure reaches 0 and
                    // triggers logout; the exception is rethrown anyway, so Process logs it and
                    // the status stays UpdateClaimsToken for the next attempt.
                    _tokenUpdateRetriesLeft--;
                    if (_tokenUpdateRetriesLeft <= 0)
                    {
                        Log.Info($"Claims token could not be updated after {MaxTokenUpdateRetries} retries. Logging out.");
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.ControllerConnectionError));
                    }

                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(ex.Message));
                    throw;
                }
            }

            if (ShouldUpdateEntitlementToken())
            {
                try
                {
                    var response = _controllerApi.UpdateEntitlementTokens();
                    // An empty token list logs the user out and ends the pass without touching the
                    // status.
                    if (response.Tokens.Count == 0)
                    {
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.NoEntitlementToken));

                        return;
                    }

                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
                    if (_tokenUpdateStatus == TokenUpdateStatus.UpdateEntitlement)
                    {
                        _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
                    }
                }
                catch (HttpUnauthorizedException)
                {
                    // A rejected entitlement request marks the claims token Expired; since the
                    // claims update check already ran, the new claims token is requested on the
                    // next pass.
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;

                    Log.Info($"Entitlement token request to controller '{controllerUrl}' has been rejected. Claims token will be updated.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (Exception ex) when (!_isService && _tokenProvider.EntitlementTokensValidity == TokenValidity.Expired && (ex is IOException || ex is HttpException))
                {
                    // Shares the retry budget with claims token updates, so failures of either
                    // kind count toward the same logout threshold.
                    _tokenUpdateRetriesLeft--;
                    if (_tokenUpdateRetriesLeft <= 0)
                    {
                        Log.Info($"Entitlement token could not be renewed after {MaxTokenUpdateRetries} retries. Logging out.");
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.ControllerConnectionError));
                    }

                    throw;
                }
            }

            if (ShouldCheckNextCaCertificate())
            {
                // The flag is cleared only after retrieval returns, so a throwing retrieval is
                // tried again on a later pass.
                _certificateProvider.RetrieveNextCaCertificate(controllerUrl, _controllerApi.CoreApi, _tokenProvider.ClaimsToken);
                _checkNextCaCertificate = false;
            }


            if (ShouldUpdateVpnCertificate())
            {
                // Runs when no VPN certificate exists or one is forced, and only while a claims
                // token exists that is not Expired.
                _controllerApi.UpdateVpnCertificate(_controllerUrl);
            }
        }

        /// <summary>
        /// Initialization needs a controller URL and a CA certificate; until the API reports itself
        /// initialized, every token and certificate step is skipped.
        /// </summary>
        private bool ShouldInitialize()
        {
            return !_controllerApi.IsInitialized &&
                _controllerUrl != null &&
                _certificateProvider.CaCertificate != null;
        }

        /// <summary>
        /// The refresh and update checks also require a selected provider.
        /// </summary>
        private bool ShouldRefreshClaimsToken(IdentityProvider selectedProvider)
        {
            if (!_controllerApi.IsInitialized || selectedProvider == null)
                return false;

            return _tokenUpdateStatus == TokenUpdateStatus.RefreshClaimsToken;
        }

        private bool ShouldUpdateClaimsToken(IdentityProvider selectedProvider)
        {
            if (!_controllerApi.IsInitialized || selectedProvider == null)
                return false;

            return _tokenUpdateStatus == TokenUpdateStatus.UpdateClaimsToken;
        }

        /// <summary>
        /// The entitlement check and the next CA check also require an existing claims token.
        /// </summary>
        private bool ShouldUpdateEntitlementToken()
        {
            if (!_controllerApi.IsInitialized || _tokenProvider.ClaimsToken == null)
                return false;

            return _tokenUpdateStatus == TokenUpdateStatus.UpdateEntitlement;
        }

        private bool ShouldUpdateVpnCertificate()
        {
            return _controllerApi.IsInitialized &&
                (_certificateProvider.VpnCertificate == null || _certificateProvider.CertificationForceUpdate == CertificationForceUpdate.VpnCert) &&
                _tokenProvider.ClaimsToken != null &&
                _tokenProvider.ClaimsTokenValidity != TokenValidity.Expired;
        }

        private bool ShouldCheckNextCaCertificate()
        {
            if (!_controllerApi.IsInitialized || _tokenProvider.ClaimsToken == null)
            {
                return false;
            }

            return _checkNextCaCertificate;
        }

        /// <summary>
        /// NoUpdate is the idle state; TokenRenewalOngoing is a waiting state that only the renewal
        /// callback leaves, by setting UpdateClaimsToken.
        /// </summary>
        private enum TokenUpdateStatus
        {
            NoUpdate,
            UpdateEntitlement,
            UpdateClaimsToken,
            StartTokenRenewal,
            TokenRenewalOngoing,
            RefreshClaimsToken
        }
    }
}
