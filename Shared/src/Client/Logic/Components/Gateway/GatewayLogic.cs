/*
 * Drives one gateway connection from a polling loop. Once the reconnect timeout allows, each
 * Process call creates the control channel if needed. It logs in with the current claims,
 * untrusted and entitlement tokens, then sends token updates. Token provider events only record
 * that fresh tokens exist; sending happens on later Process calls, steered by _tokenAction. Token
 * and session errors caught in Process become token-validity changes, timeout adjustments or a
 * forced login, so the next pass retries. Dispose must be called to tear down the channel and
 * remove the event handlers the constructor adds.
 */
using Shared.Base.Types;
using Shared.Base.Exceptions;
using Shared.Debug;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using System;
using System.IO;
using TokenValidity = Shared.Client.Logic.Provider.Interfaces.TokenValidity;

namespace Shared.Client.Logic.Components.Gateway
{
    public class GatewayLogic : IGatewayLogic
    {
        /// <summary>
        /// Work still owed to the gateway: Login sends a full login, Update sends only the current
        /// tokens, and Nothing means no request is due.
        /// </summary>
        private enum TokenActions
        {
            Nothing,
            Login,
            Update,
        }

        private readonly ClientAppSource _clientAppSource;

        /// <summary>
        /// Extra amount added to the reconnect timeout's buffer when the gateway reports an
        /// incompatible API version.
        /// </summary>
        private const int TimeoutOnApiIncompatible = 30;

        private IControlChannelClient _controlChannelClient;

        private IControlChannelRequestHandler<bool> _loginRequestHandler;

        private IControlChannelRequestHandler<bool> _updateTokensRequestHandler;

        /// <summary>
        /// Set after the gateway asks for a claims token refresh or replacement; while true no
        /// login is sent. HandleClaimsTokenUpdated, the SessionNotFoundException path and CleanUp
        /// clear it.
        /// </summary>
        private bool _waitingClaimsTokenUpdate;

        /// <summary>
        /// Set by every accepted token event and cleared each time a login or update request is
        /// created; still true after a request completes means newer tokens exist and an update
        /// must follow.
        /// </summary>
        private bool _hasIncomingTokenDuringRequest;

        /// <summary>
        /// Starts at Login so the first pass with a connected channel logs in.
        /// </summary>
        private TokenActions _tokenAction = TokenActions.Login;

        private readonly ITokenProvider _tokenProvider;

        private readonly IUntrustedClaimsTokenConsumer _untrustedTokenConsumer;

        private readonly IControlChannelFactory _controlChannelFactory;

        private readonly Timeout _controlChannelReconnectTimeout;

        private readonly string _siteName;

        private readonly string _gatewayDebugString;

        /// <summary>
        /// Guards only DisposeControlChannel; channel creation in ProcessInternal does not take
        /// this lock.
        /// </summary>
        private readonly object _controlChannelDisposeLock = new object();

        public LogicStatus Status { get; set; }

        public string GatewayName { get; }

        public GatewayLogic(
            string siteName,
            string gatewayName,
            IControlChannelFactory controlChannelFactory,
            ITokenProvider tokenProvider,
            IUntrustedClaimsTokenConsumer untrustedTokenConsumer,
            ClientAppSource clientAppSource,
            Timeout increasingTimeout
        )
        {
            _siteName = siteName;
            GatewayName = gatewayName;

            _clientAppSource = clientAppSource;

            _tokenProvider = tokenProvider;
            // Host of the control channel URL, used only in log text; null when the factory has no
            // URL.
            _gatewayDebugString = controlChannelFactory.ControlChannelUrl?.Host;

            _controlChannelFactory = controlChannelFactory;
            _controlChannelReconnectTimeout = increasingTimeout;

            // These subscriptions keep this instance reachable from the token sources until
            // CleanUp removes them.
            _tokenProvider.OnClaimsTokenUpdated += HandleClaimsTokenUpdated;
            _tokenProvider.OnEntitlementTokensUpdated += HandleEntitlementTokensUpdated;
            _untrustedTokenConsumer = untrustedTokenConsumer;
            _untrustedTokenConsumer.OnUntrustedClaimsTokenUpdated += HandleUntrustedClaimsTokenUpdated;
        }

        public void AddTimeoutBuffer(int timeout)
        {
            _controlChannelReconnectTimeout.AddTimeoutBuffer(timeout);
        }

        public void ChangeTimeoutBehavior(Timeout.Behavior behavior)
        {
            _controlChannelReconnectTimeout.TimeoutBehavior = behavior;
        }

        public void ForceReconnect()
        {
            // Only changes state; the login goes out on the next Process pass that finds the
            // channel connected and no claims wait pending.
            _tokenAction = TokenActions.Login;
        }

        /// <summary>
        /// Drops any in-flight update handler so its result is never collected and the next pass
        /// builds a new update with the latest tokens. A pending Login is kept, because the login
        /// path switches to Update itself when the flag is set; Nothing becomes Update.
        /// </summary>
        private void NewTokenArrived()
        {
            _hasIncomingTokenDuringRequest = true;
            _updateTokensRequestHandler = null;
            if (_tokenAction != TokenActions.Login)
            {
                _tokenAction = TokenActions.Update;
            }
        }

        private void HandleClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            if (claimsToken == null)
            {
                return;
            }

            Log.Info($"New claims token [{claimsToken.Info.TokenId}] supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
            // A usable claims token ends the wait set in Process, which allows login again.
            _waitingClaimsTokenUpdate = false;
        }

        private void HandleEntitlementTokensUpdated(AuthorizationData authorizationData)
        {
            // Entitlement updates are ignored while the provider still reports the entitlement
            // tokens as Expired.
            if (_tokenProvider.EntitlementTokensValidity == TokenValidity.Expired || authorizationData == null)
            {
                return;
            }

            Log.Info($"New entitlement token supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
        }

        private void HandleUntrustedClaimsTokenUpdated(UntrustedClaimsToken untrustedClaimsToken)
        {
            if (untrustedClaimsToken == null)
            {
                return;
            }

            Log.Info($"New device claims supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
        }

        public void Dispose()
        {
            CleanUp();
        }

        private void CleanUp()
        {
            DisposeControlChannel();

            _tokenProvider.OnClaimsTokenUpdated -= HandleClaimsTokenUpdated;
            _tokenProvider.OnEntitlementTokensUpdated -= HandleEntitlementTokensUpdated;
            _untrustedTokenConsumer.OnUntrustedClaimsTokenUpdated -= HandleUntrustedClaimsTokenUpdated;

            _waitingClaimsTokenUpdate = false;
            _tokenAction = TokenActions.Nothing;
        }

        private void DisposeControlChannel()
        {
            lock (_controlChannelDisposeLock)
            {
                if (_controlChannelClient == null)
                {
                    return;
                }

                Log.Debug("Disposing control channel client");
                // Removing the handler before Dispose stops the old channel from replacing the
                // client app list.
                _controlChannelClient.OnAppUpdate -= HandleAppUpdate;
                _controlChannelFactory.CleanUp();
                _controlChannelClient.Dispose();
                // A null channel is what makes ProcessInternal build a new one on its next pass.
                _controlChannelClient = null;
            }
        }

        /// <summary>
        /// Runs at most one attempt per timeout period. Any result other than Failed resets the
        /// timeout; Success marks the logic Idle, while Continue leaves Status unchanged. Failed,
        /// or a caught exception, falls through to mark Status Working without resetting the
        /// timeout. Exception types not listed below propagate to the caller.
        /// </summary>
        public void Process(Time currentTime)
        {
            if (!_controlChannelReconnectTimeout.HasTimedOut(currentTime))
            {
                return;
            }

            try
            {
                // Activated before the attempt, so the paths that do not reset it only retry once
                // it times out again.
                _controlChannelReconnectTimeout.ActivateTimeout(currentTime);
                var result = ProcessInternal();

                if (result != ProcessResult.Failed)
                {
                    _controlChannelReconnectTimeout.Reset();

                    if (result == ProcessResult.Success)
                    {
                        Status = LogicStatus.Idle;
                    }

                    return;
                }
            }
            catch (ClaimsTokenNeedsRefreshException ex)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' could not process the claims token. Will refresh the token. Reason: {ex.Message}");

                // NeedsRefresh plus the wait flag holds back the login until the provider raises a
                // new claims token.
                _tokenProvider.ClaimsTokenValidity = TokenValidity.NeedsRefresh;
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = true;
            }
            catch (NewClaimsTokenRequiredException ex)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' rejected the claims token. Will get a new claims token from controller. Reason: {ex.Message}");

                // With both tokens Expired, ProcessInternal returns Failed on every pass until
                // their validity changes.
                _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = true;
            }
            catch (NewEntitlementTokenRequiredException ex)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' rejected the entitlement token. Will get new entitlement tokens from controller. Reason: {ex.Message}");

                // Only the entitlement validity changes; the channel and the token action are left
                // as they are.
                _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
            }
            catch (ApiVersionIncompatibleException ex)
            {
                Log.Error($"Incompatible API version [{ex.Message}] with gateway '{_gatewayDebugString}'.");
                _controlChannelReconnectTimeout.AddTimeoutBuffer(TimeoutOnApiIncompatible);
            }
            catch (SessionNotFoundException)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' does not recognize us.");
                // Resets the timeout and clears any claims wait so a fresh login can be sent with
                // the current tokens.
                _controlChannelReconnectTimeout.Reset();
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = false;
            }
            catch (IOException ex)
            {
                Log.Warn($"Connection/request to gateway '{_gatewayDebugString}' failed. {ex.Message}");
            }
            catch (Exception exception) when (exception is UntrustedClaimsTokenInvalidException || exception is OperationFailedException)
            {
                Log.Error($"Connection to gateway '{_gatewayDebugString}' failed due to '{exception.Message}'");
            }

            Status = LogicStatus.Working;
        }

        private ProcessResult ProcessInternal()
        {
            // Nothing is created or sent while either token is Expired.
            if (_tokenProvider.ClaimsTokenValidity == TokenValidity.Expired || _tokenProvider.EntitlementTokensValidity == TokenValidity.Expired)
            {
                return ProcessResult.Failed;
            }

            // A dropped channel is discarded and rebuilt rather than reused.
            if (_controlChannelClient?.Connection == ControlChannel.Interfaces.Connection.Disconnected)
            {
                Log.Warn($"Gateway connection to '{_gatewayDebugString}' is lost. Will reconnect.");
                DisposeControlChannel();
            }

            if (_controlChannelClient == null)
            {
                Log.Info($"Creating a new gateway connection to '{_gatewayDebugString}'.");
                try
                {
                    _controlChannelClient = _controlChannelFactory.CreateControlChannelClient(this);
                }
                catch (IOException ex)
                {
                    Log.Error($"Connection problem with gateway '{_gatewayDebugString}'. Reason: {ex.Message}");
                    return ProcessResult.Failed;
                }

                // A new channel has no session, so stale request handlers are dropped and a login
                // is forced whatever the previous action was.
                _controlChannelClient.OnAppUpdate += HandleAppUpdate;

                _loginRequestHandler = null;
                _updateTokensRequestHandler = null;
                _tokenAction = TokenActions.Login;
            }

            return ProcessApis(_controlChannelClient);
        }

        private void HandleAppUpdate(AppsContract apps)
        {
            // Each app update replaces the whole client app list with the parsed contract.
            _clientAppSource.ClientApps = ClientAppParser.Parse(apps);
        }

        private bool ControlChannelConnected()
        {
            return _controlChannelClient != null
                && _controlChannelClient.Connection == ControlChannel.Interfaces.Connection.Connected;
        }

        private ProcessResult ProcessApis(IControlChannelClient controlChannelClient)
        {
            // Login runs first; on Success it either finishes or falls into the Update block in
            // the same call. Example: an entitlement token arrives while the login is pending, so
            // _hasIncomingTokenDuringRequest is true; when the login completes, _tokenAction
            // becomes Update and an update request is created in this same pass.
            if (ControlChannelConnected() && _tokenAction == TokenActions.Login && !_waitingClaimsTokenUpdate)
            {
                var loginResult = HandleLoginRequest(controlChannelClient);
                if (loginResult != ProcessResult.Aborted)
                {
                    if (loginResult == ProcessResult.Failed)
                    {
                        Log.Info($"Gateway '{_gatewayDebugString}' has rejected the login request.");
                    }
                    if (loginResult != ProcessResult.Success)
                    {
                        // Continue (login still pending) and Failed both stop here; _tokenAction
                        // stays Login, so the same handler is polled next pass after Continue.
                        return loginResult;
                    }

                    Log.Info($"Successfully logged into gateway '{_gatewayDebugString}'.");
                }

                // No token arrived since the login request read the tokens, so the gateway is up
                // to date.
                if (!_hasIncomingTokenDuringRequest)
                {
                    _tokenAction = TokenActions.Nothing;
                    return loginResult;
                }

                _tokenAction = TokenActions.Update;
            }

            if (ControlChannelConnected() && _tokenAction == TokenActions.Update)
            {
                var updateResult = HandleUpdateTokensRequest(controlChannelClient);

                if (updateResult != ProcessResult.Aborted)
                {
                    if (updateResult == ProcessResult.Failed)
                    {
                        Log.Info($"Gateway '{_gatewayDebugString}' has rejected the update-tokens request.");
                    }
                    if (updateResult != ProcessResult.Success)
                    {
                        return updateResult;
                    }

                    Log.Info($"Successfully updated tokens on gateway '{_gatewayDebugString}'.");

                    if (_hasIncomingTokenDuringRequest)
                    {
                        // A token arrived while this update was in flight; _tokenAction stays
                        // Update, so another update goes out next pass.
                        return ProcessResult.Continue;
                    }
                }

                // Reached on Success, or on Aborted when there was nothing to send.
                _tokenAction = TokenActions.Nothing;
            }

            return ProcessResult.Success;
        }

        /// <summary>
        /// Polls one login request across passes: the handler is created once and kept in
        /// _loginRequestHandler until its result is collected. With no claims token nothing is sent
        /// and Success is returned.
        /// </summary>
        private ProcessResult HandleLoginRequest(IControlChannelClient controlChannelClient)
        {
            if (_loginRequestHandler == null && !CreateLoginRequest(controlChannelClient, out _loginRequestHandler))
            {
                return ProcessResult.Success;
            }

            if (!_loginRequestHandler.ResultCollected())
            {
                return ProcessResult.Continue;
            }

            // The field is cleared before the result is read, so if GetResult throws, the next
            // login creates a new request.
            var result = _loginRequestHandler;
            _loginRequestHandler = null;

            if (!result.GetResult())
            {
                return ProcessResult.Failed;
            }
            return ProcessResult.Success;
        }

        /// <summary>
        /// Login needs a claims token; the untrusted and entitlement tokens are passed as read,
        /// possibly null.
        /// </summary>
        private bool CreateLoginRequest(IControlChannelClient controlChannelClient, out IControlChannelRequestHandler<bool> requestHandler)
        {
            requestHandler = null;
            var claimsToken = _tokenProvider.ClaimsToken;
            var untrustedClientToken = _untrustedTokenConsumer.UntrustedClaimsToken;
            var entitlementToken = _tokenProvider.GetEntitlementToken(_siteName);

            if (claimsToken == null)
            {
                _loginRequestHandler = null;
                return false;
            }

            Log.Info($"Logging in to gateway '{_gatewayDebugString}'.");
            _hasIncomingTokenDuringRequest = false;
            requestHandler = controlChannelClient.BeginLogin(claimsToken, untrustedClientToken, entitlementToken);
            return true;
        }

        private ProcessResult HandleUpdateTokensRequest(IControlChannelClient controlChannelClient)
        {
            // Aborted means none of the three tokens exists, so there is nothing to update.
            if (_updateTokensRequestHandler == null && !CreateTokenUpdateRequest(controlChannelClient, out _updateTokensRequestHandler))
            {
                return ProcessResult.Aborted;
            }

            if (!_updateTokensRequestHandler.ResultCollected())
            {
                return ProcessResult.Continue;
            }

            var result = _updateTokensRequestHandler;
            _updateTokensRequestHandler = null;

            if (!result.GetResult())
            {
                return ProcessResult.Failed;
            }
            return ProcessResult.Success;
        }

        private bool CreateTokenUpdateRequest(IControlChannelClient controlChannelClient, out IControlChannelRequestHandler<bool> requestHandler)
        {
            requestHandler = null;
            var claimsToken = _tokenProvider.ClaimsToken;
            var untrustedClientToken = _untrustedTokenConsumer.UntrustedClaimsToken;
            var entitlementToken = _tokenProvider.GetEntitlementToken(_siteName);

            // Unlike login, an update is sent when any one of the three tokens is present, with
            // the missing ones passed as null.
            if (claimsToken == null && untrustedClientToken == null && entitlementToken == null)
            {
                _updateTokensRequestHandler = null;
                return false;
            }

            Log.Info($"Updating tokens at gateway '{_gatewayDebugString}'.");
            _hasIncomingTokenDuringRequest = false;
            requestHandler = controlChannelClient.BeginUpdateTokens(claimsToken, untrustedClientToken, entitlementToken);
            return true;
        }
    }
}
