/*
 * Token action of type Renewal carrying a token id and a remaining-time count.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class TokenRenewal : ITokenAction
    {
        public TokenRenewal(string tokenId, int timeLeft)
        {
            TokenId = tokenId;
            TimeLeft = timeLeft;
        }

        public string TokenId { get; }
        public int TimeLeft { get; }

        public ControlChannelType Type => ControlChannelType.Renewal;

        public override string ToString()
        {
            // TimeLeft is not included in the text.
            return $"TokenId: {TokenId}, Type: {Type}";
        }
    }
}
