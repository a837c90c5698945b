using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The controller's signed claims token: the raw JWT as it is sent back, and its payload.
    /// </summary>
    public class ClaimsToken
    {
        public ClaimsToken(string token, ClaimsTokenContract info)
        {
            Token = token;
            Info = info;
        }

        public string Token { get; }
        public ClaimsTokenContract Info { get; }

        public override string ToString() => Info?.ToString();
    }
}
