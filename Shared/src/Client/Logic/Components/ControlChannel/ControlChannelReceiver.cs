/*
 * Links a remedy-event source to the objects that act on it. Display-message, OTP, reason and
 * password remedies go to the remedy consumer. Token renewal, revocation and session removal
 * update the token provider's token id and time left. Handlers are attached in the constructor and
 * detached in Dispose on the same source, and the debug string only tags log lines. App-update
 * events are not subscribed.
 */
using System;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelReceiver : IDisposable
    {
        private readonly string _debugString;
        private readonly IControlChannelRemedyEvents _controlChannelRemedyEvents;
        private readonly IRemedyConsumer _remedyConsumer;
        private readonly ITokenProvider _tokenProvider;

        public ControlChannelReceiver(string debugString, IControlChannelRemedyEvents controlChannelRemedyEvents, IRemedyConsumer remedyConsumer, ITokenProvider tokenProvider)
        {
            _debugString = debugString;
            _controlChannelRemedyEvents = controlChannelRemedyEvents;
            _remedyConsumer = remedyConsumer;
            _tokenProvider = tokenProvider;
            AddControlChannelEvents(controlChannelRemedyEvents);
        }

        public void Dispose()
        {
            RemoveControlChannelEvents(_controlChannelRemedyEvents);
        }

        /// <summary>
        /// Every handler added here must also be removed in RemoveControlChannelEvents, or the
        /// source keeps the receiver reachable and calling its handlers after Dispose.
        /// </summary>
        private void AddControlChannelEvents(IControlChannelRemedyEvents channelEvent)
        {
            channelEvent.OnDisplayMessage += HandleDisplayMessage;
            channelEvent.OnOtpAuth += HandleOtp;
            channelEvent.OnReason += HandleReason;
            channelEvent.OnEnterPassword += HandleEnterPassword;
            channelEvent.OnTokenRevocation += HandleTokenRevocation;
            channelEvent.OnTokenRenewal += HandleTokenRenewal;
            channelEvent.OnSessionRemoved += HandleSessionRemoved;
        }

        private void RemoveControlChannelEvents(IControlChannelRemedyEvents channelEvent)
        {
            channelEvent.OnDisplayMessage -= HandleDisplayMessage;
            channelEvent.OnOtpAuth -= HandleOtp;
            channelEvent.OnReason -= HandleReason;
            channelEvent.OnEnterPassword -= HandleEnterPassword;
            channelEvent.OnTokenRevocation -= HandleTokenRevocation;
            channelEvent.OnTokenRenewal -= HandleTokenRenewal;
            channelEvent.OnSessionRemoved -= HandleSessionRemoved;
        }

        private void HandleDisplayMessage(RemedyDisplayMessage displayMessage)
        {
            Log.Info($"Display Message remedy action is received by '{_debugString}'. {displayMessage}");
            _remedyConsumer.Consume(displayMessage);
        }

        private void HandleOtp(RemedyOtp otp)
        {
            Log.Info($"OTP remedy action is received by '{_debugString}'. {otp}");
            _remedyConsumer.Consume(otp);
        }

        private void HandleReason(RemedyReason reason)
        {
            Log.Info($"Reason remedy action is received by '{_debugString}'. {reason}");
            _remedyConsumer.Consume(reason);
        }

        private void HandleEnterPassword(RemedyEnterPassword enterPassword)
        {
            Log.Info($"Password remedy action is received by '{_debugString}'. {enterPassword}");
            _remedyConsumer.Consume(enterPassword);
        }

        /// <summary>
        /// Revocation and renewal are handled alike: both pass the token id and time left to
        /// UpdateTokenId, so any difference in treatment lies in the token provider.
        /// </summary>
        private void HandleTokenRevocation(TokenRevocation tokenRevocation)
        {
            Log.Info("Token revocation for [" + tokenRevocation.TokenId + "] is received by '" + _debugString + "'. Will update the token.");
            _tokenProvider.UpdateTokenId(tokenRevocation.TokenId, tokenRevocation.TimeLeft);
        }

        private void HandleTokenRenewal(TokenRenewal tokenRenewal)
        {
            Log.Info("Token renewal for [" + tokenRenewal.TokenId + "] is received by '" + _debugString + "'. Will update the token.");
            _tokenProvider.UpdateTokenId(tokenRenewal.TokenId, tokenRenewal.TimeLeft);
        }

        /// <summary>
        /// The notification carries no token id, so the current claims token's id is used with zero
        /// time left. The provider's ClaimsToken and its Info must be non-null here. The reason
        /// text is not used.
        /// </summary>
        private void HandleSessionRemoved(SessionRemoved reason)
        {
            var tokenId = _tokenProvider.ClaimsToken.Info.TokenId;
            Log.Info("Session removed for [" + tokenId + "] is received by '" + _debugString + "'. Will update the token if not logging out.");
            _tokenProvider.UpdateTokenId(tokenId, 0);
        }
    }
}
