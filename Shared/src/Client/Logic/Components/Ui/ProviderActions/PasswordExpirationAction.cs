/*
 * User action warning that the password expires. It uses a fixed Id and keeps the expiration
 * timestamp as the string it received.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class PasswordExpirationAction : UserAction
    {
        private const string FixedId = "password-expiration";

        public string ExpirationTimestamp { get; }

        public PasswordExpirationAction(string message, string expirationTimestamp) :
            base(FixedId, message, null)
        {
            // Stored as given, with no parsing, so its format is whatever the caller supplies.
            ExpirationTimestamp = expirationTimestamp;
        }

        public override string ToString()
        {
            return $"Message: {Message}, ExpirationTimestamp: {ExpirationTimestamp}";
        }

        public override string Type => "passwordExpiration";
    }
}
