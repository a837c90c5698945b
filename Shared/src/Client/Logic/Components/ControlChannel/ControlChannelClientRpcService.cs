/*
 * Receives gateway notifications as JSON-RPC service methods and turns their raw arguments into
 * typed remedy, token and app-update objects. These are raised through the
 * IControlChannelRemedyEvents events, the kind of source ControlChannelClient subscribes to in its
 * constructor. A notification whose event has no subscriber is dropped, and on_error only logs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelClientRpcService : IJsonRpcService, IControlChannelRemedyEvents
    {
        public event DisplayMessageDelegate OnDisplayMessage;
        public event OtpAuthenticationDelegate OnOtpAuth;
        public event RenewPasswordDelegate OnEnterPassword;
        public event ReasonDelegate OnReason;
        public event TokenRenewalDelegate OnTokenRenewal;
        public event TokenRevocationDelegate OnTokenRevocation;
        public event SessionRemovedDelegate OnSessionRemoved;
        public event AppUpdateDelegate OnAppUpdate;

        public void on_display_message(string message, string actionIdentifier)
        {
            Log.Debug($"Display Message '{message}'");
            OnDisplayMessage?.Invoke(new RemedyDisplayMessage(message, actionIdentifier));
        }

        /// <summary>
        /// providerId must be GUID text, because new Guid throws on any other string or on null
        /// before the event is raised.
        /// </summary>
        public void on_otp_authentication(string message, string claimSuffix, string providerId, string actionIdentifier, string displayName)
        {
            Log.Debug("On Otp '" + providerId + "'");
            OnOtpAuth?.Invoke(new RemedyOtp(message, new RemedyProperties(claimSuffix, new Guid(providerId), displayName), actionIdentifier));
        }

        /// <summary>
        /// Unlike the OTP path, the provider id is passed on as the raw string, so no GUID format
        /// is required.
        /// </summary>
        public void on_password_authentication(string message, string claimSuffix, string providerId, string actionIdentifier, string displayName)
        {
            Log.Debug("On EnterPassword '" + message + "'");
            OnEnterPassword?.Invoke(new RemedyEnterPassword(message, new RemedyProperties(claimSuffix, providerId, displayName), actionIdentifier));
        }

        /// <summary>
        /// A reason remedy names no provider, so its properties carry Guid.Empty as the provider
        /// id.
        /// </summary>
        public void on_reason(string message, string claimSuffix, string actionIdentifier, string displayName)
        {
            Log.Debug("On Reason '" + message + "'");
            OnReason?.Invoke(new RemedyReason(message, new RemedyProperties(claimSuffix, Guid.Empty, displayName), actionIdentifier));
        }

        public void on_token_renewal_notification(string id, long timeLeft)
        {
            Log.Debug("On Token renewal notification '" + id + "'");
            // In the default unchecked context the long is narrowed by wrapping: 2147483648
            // becomes -2147483648.
            OnTokenRenewal?.Invoke(new TokenRenewal(id, (int)timeLeft));
        }

        public void on_token_revocation(string id, string reason, long timeLeft)
        {
            Log.Debug("On Token revocation notification '" + id + "'");
            // Same long-to-int narrowing of timeLeft as in renewal notifications.
            OnTokenRevocation?.Invoke(new TokenRevocation(id, reason, (int)timeLeft));
        }

        public void on_session_removed(string reason)
        {
            Log.Debug("On Session removed notification '" + reason + "'");
            OnSessionRemoved?.Invoke(new SessionRemoved(reason));
        }

        public void on_app_update(JObject apps)
        {
            Log.Debug("On Apps Update notification");
            // Reads the JSON object as a map from key to AppContract; a null apps argument throws
            // here, before any event is raised.
            var content = apps.ToObject<Dictionary<string, AppContract>>();
            OnAppUpdate?.Invoke(new AppsContract { Apps = content });
        }

        public void on_error(long code, string message)
        {
            Log.Error($"Returned generic error with code '{code}' and message '{message}'");
        }
    }
}
