/*
 * A password warning handed on as an IConsumable, holding the message and the expiry string as
 * given.
 */
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Password warning consumable
    /// </summary>
    public class PasswordWarningConsumable : IConsumable
    {
        public PasswordWarningConsumable(string message, string expires)
        {
            Expires = expires;
            Message = message;
        }

        public string Message { get; }

        public string Expires { get; }
    }
}
