/*
 * Token action of type Revocation carrying a token id, a reason and a remaining-time count.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class TokenRevocation : ITokenAction
    {
        public string TokenId { get; }
        public string Reason { get; }
        public int TimeLeft { get; }

        public ControlChannelType Type => ControlChannelType.Revocation;

        public TokenRevocation(string tokenId, string reason, int timeLeft)
        {
            TokenId = tokenId;
            Reason = reason;
            TimeLeft = timeLeft;
        }

        public override string ToString()
        {
            // TimeLeft is not included in the text.
            return $"TokenId: {TokenId}, Type: {Type}, Reason: {Reason}";
        }
    }
}
