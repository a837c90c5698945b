/*
 * Wraps an RPC connection to the gateway as a control channel. Login and token-update requests go
 * out as versioned auth-token contracts, and their results come back later through request
 * handlers, with RPC error codes turned into typed exceptions. Remedy and token notifications from
 * the injected remedy-event source are raised again from this object's own events, so consumers
 * subscribe here. Server-side errors also record a disconnect reason. OnControlChannelClosed
 * reports that reason when the RPC layer disconnects or the client is disposed.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Base.Exceptions;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Tokens;
using Shared.Client.Tokens.Contracts;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.Rpc;
using Shared.Communication.Rpc.Interfaces;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelClient : IControlChannelClient, IControlChannelRemedyEvents
    {
        private readonly IRpcCommunication _rpc;
        private readonly int _clientVersion;

        /// <summary>
        /// The connection is taken to be open at construction. Connection is set only here and in
        /// HandleDisconnect, so it moves just once, from Connected to Disconnected, for the life of
        /// the instance.
        /// </summary>
        public ControlChannelClient(IRpcCommunication rpc, IControlChannelRemedyEvents controlChannelRemedyClientRpcService, int clientVersion)
        {
            Connection = Connection.Connected;
            _clientVersion = clientVersion;
            _rpc = rpc;
            _rpc.OnDisconnected += HandleDisconnect;
            controlChannelRemedyClientRpcService.OnDisplayMessage += NotifyOnDisplayMessage;
            controlChannelRemedyClientRpcService.OnReason += NotifyOnReason;
            controlChannelRemedyClientRpcService.OnEnterPassword += NotifyOnEnterPassword;
            controlChannelRemedyClientRpcService.OnOtpAuth += NotifyOnOtpAuth;
            controlChannelRemedyClientRpcService.OnTokenRenewal += NotifyOnTokenRenewal;
            controlChannelRemedyClientRpcService.OnTokenRevocation += NotifyOnRevocation;
            controlChannelRemedyClientRpcService.OnSessionRemoved += NotifyOnSessionRemoved;
            controlChannelRemedyClientRpcService.OnAppUpdate += NotifyOnAppUpdate;
        }

        public Connection Connection { get; private set; }

        /// <summary>
        /// Why the channel closes: taken from the gateway's last error.
        /// </summary>
        private DisconnectReason _disconnectReason = DisconnectReason.General;

        public event DisplayMessageDelegate OnDisplayMessage;

        public event OtpAuthenticationDelegate OnOtpAuth;

        public event RenewPasswordDelegate OnEnterPassword;

        public event ReasonDelegate OnReason;

        public event TokenRenewalDelegate OnTokenRenewal;

        public event TokenRevocationDelegate OnTokenRevocation;

        public event SessionRemovedDelegate OnSessionRemoved;

        public event AppUpdateDelegate OnAppUpdate;

        public event ControlChannelClosedDelegate OnControlChannelClosed;

        /// <summary>
        /// Member order fixes the numeric values 0 to 9 that ConvertFromErrorCode casts gateway
        /// codes to. Reordering or inserting members changes which exception each code produces.
        /// </summary>
        private enum ControlChannelErrorCodes
        {
            NoSession,
            ServerError,
            InvalidMessage,
            ClaimsTokenInvalid,
            EntitlementTokenInvalid,
            ClaimsTokenExpired,
            EntitlementTokenExpired,
            EntitlementTokenRevoked,
            ClaimsTokenRevoked,
            UntrustedClaimsTokenInvalid,
        }

        /// <summary>
        /// HandleDisconnect is unhooked before the RPC layer is disposed, so a disconnect raised
        /// during disposal is not handled through the event. The direct call then sets Disconnected
        /// and fires OnControlChannelClosed with the recorded reason.
        /// </summary>
        public void Dispose()
        {
            _rpc.OnDisconnected -= HandleDisconnect;
            _rpc.Dispose();
            HandleDisconnect();
        }

        /// <summary>
        /// Returns the handler at once; the outcome arrives later through the callback the handler
        /// creates, run from a continuation whatever state the task ends in. claimsToken and
        /// entitlementToken must be non-null here. An RpcException thrown while starting the
        /// request reaches the caller already converted, not through the handler.
        /// </summary>
        public IControlChannelRequestHandler<bool> BeginLogin(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
        {
            Log.Debug($"[Login: begin with '{claimsToken.Info.TokenId}']");
            var handler = new ControlChannelRequestHandler<bool>();
            var authContract = new AuthTokenContract
            {
                ClaimsToken = claimsToken.Token,
                UntrustedClaimsToken = TokenParser.CreateUntrustedClaimsToken(untrustedClaimsToken),
                EntitlementToken = entitlementToken.Raw,
            };
            var task = RequestWithTask<bool>("login", authContract);
            task.ContinueWith(resultTask =>
            {
                ContinueTaskResult(task, handler.CreateRequest());
            });

            return handler;
        }

        /// <summary>
        /// Same flow as BeginLogin under update-tokens, except that any token may be null; its
        /// contract field is then sent as null.
        /// </summary>
        public IControlChannelRequestHandler<bool> BeginUpdateTokens(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
        {
            Log.Debug("[UpdateTokens]");
            var handler = new ControlChannelRequestHandler<bool>();
            var authContract = new AuthTokenContract
            {
                ClaimsToken = claimsToken?.Token,
                UntrustedClaimsToken = untrustedClaimsToken == null ? null : TokenParser.CreateUntrustedClaimsToken(untrustedClaimsToken),
                EntitlementToken = entitlementToken?.Raw,
            };
            var task = RequestWithTask<bool>("update-tokens", authContract);
            task.ContinueWith(resultTask =>
            {
                ContinueTaskResult(task, handler.CreateRequest());
            });

            return handler;
        }

        /// <summary>
        /// A fault yields default(T), which is false for the bool requests, with the first inner
        /// exception of the task's AggregateException mapped by ConvertFromErrorCode. A
        /// cancellation yields default(T) with no error. Success passes the task's result with no
        /// error.
        /// </summary>
        private void ContinueTaskResult<T>(Task<T> task, Action<AsyncRequestResult<T>> callback)
        {
            if (task.IsFaulted)
            {
                callback(new AsyncRequestResult<T>(default(T), ConvertFromErrorCode(task.Exception?.InnerException)));
            }
            else if (task.IsCanceled)
            {
                callback(new AsyncRequestResult<T>(default(T), null));
            }
            else
            {
                callback(new AsyncRequestResult<T>(task.Result, null));
            }
        }

        private Task<T> RequestWithTask<T>(string method, AuthTokenContract contract)
        {
            // Writes the client version into the caller's contract object before sending, so each
            // login and token update carries it.
            contract.Version = _clientVersion;

            // Only an RpcException thrown while starting the request is caught here; a failure
            // reported later through the task is converted in ContinueTaskResult.
            try
            {
                return _rpc.RequestWithObjectTask<T>(method, contract);
            }
            catch (RpcException e)
            {
                throw ConvertFromErrorCode(e);
            }
        }

        /// <summary>
        /// Casts the RPC error's numeric code to ControlChannelErrorCodes. For example, code 4
        /// becomes EntitlementTokenInvalid and yields NewEntitlementTokenRequiredException. Any
        /// other exception type, or null, is returned unchanged.
        /// </summary>
        private Exception ConvertFromErrorCode(Exception e)
        {
            if (!(e is RpcException rpcException))
            {
                return e;
            }

            var errorCode = (ControlChannelErrorCodes)rpcException.RpcError.Code;

            switch (errorCode)
            {
                case ControlChannelErrorCodes.NoSession:
                    return new Types.SessionNotFoundException();
                case ControlChannelErrorCodes.ClaimsTokenInvalid:
                    return new ClaimsTokenNeedsRefreshException(errorCode.ToString(), e);
                case ControlChannelErrorCodes.ClaimsTokenExpired:
                case ControlChannelErrorCodes.ClaimsTokenRevoked:
                    return new NewClaimsTokenRequiredException(errorCode.ToString(), e);
                case ControlChannelErrorCodes.EntitlementTokenInvalid:
                case ControlChannelErrorCodes.EntitlementTokenExpired:
                case ControlChannelErrorCodes.EntitlementTokenRevoked:
                    return new NewEntitlementTokenRequiredException(errorCode.ToString(), e);
                case ControlChannelErrorCodes.UntrustedClaimsTokenInvalid:
                    Log.Warn("Gateway did not accept the device claims.");
                    return new UntrustedClaimsTokenInvalidException(errorCode.ToString(), e);
                // Only the server-error, invalid-message and unknown-code cases record a
                // disconnect reason; token and session errors leave _disconnectReason as it was.
                case ControlChannelErrorCodes.ServerError:
                    _disconnectReason = DisconnectReason.InternalServerError;
                    return new OperationFailedException("Internal Server Error on gateway. " + e.Message + ".", e);
                case ControlChannelErrorCodes.InvalidMessage:
                    _disconnectReason = DisconnectReason.ApiIncompatible;
                    return new OperationFailedException("Something is not right. " + e.Message + ".", e);
                // Codes outside 0 to 9, such as 42, land here and set the reason to Unknown.
                default:
                    _disconnectReason = DisconnectReason.Unknown;
                    return new OperationFailedException("Something is not right. " + e.Message + ".", e);
            }
        }

        /// <summary>
        /// Reached from the RPC OnDisconnected event or from Dispose. It reports the reason
        /// ConvertFromErrorCode last recorded, or General if none was recorded.
        /// </summary>
        private void HandleDisconnect()
        {
            Log.Debug("Control channel is disconnected.");
            Connection = Connection.Disconnected;
            NotifyOnControlChannelClosed(_disconnectReason);
        }

        /// <summary>
        /// Each Notify method raises the matching event of the remedy source again on this object;
        /// with no subscribers the null-conditional call does nothing.
        /// </summary>
        private void NotifyOnDisplayMessage(Types.RemedyDisplayMessage remedyDisplayMessage)
        {
            OnDisplayMessage?.Invoke(remedyDisplayMessage);
        }

        private void NotifyOnReason(Types.RemedyReason remedyReason)
        {
            OnReason?.Invoke(remedyReason);
        }

        private void NotifyOnEnterPassword(Types.RemedyEnterPassword enterPassword)
        {
            OnEnterPassword?.Invoke(enterPassword);
        }

        private void NotifyOnOtpAuth(Types.RemedyOtp remedyOtp)
        {
            OnOtpAuth?.Invoke(remedyOtp);
        }

        private void NotifyOnTokenRenewal(Types.TokenRenewal token)
        {
            OnTokenRenewal?.Invoke(token);
        }

        private void NotifyOnRevocation(Types.TokenRevocation token)
        {
            OnTokenRevocation?.Invoke(token);
        }

        private void NotifyOnSessionRemoved(Types.SessionRemoved session)
        {
            OnSessionRemoved?.Invoke(session);
        }

        private void NotifyOnControlChannelClosed(DisconnectReason reason)
        {
            OnControlChannelClosed?.Invoke(reason);
        }

        private void NotifyOnAppUpdate(AppsContract apps)
        {
            OnAppUpdate?.Invoke(apps);
        }
    }
}
