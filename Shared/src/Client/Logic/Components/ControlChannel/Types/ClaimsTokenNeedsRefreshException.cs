/*
 * Exception carrying a message and an inner cause, for a claims token that needs refreshing.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class ClaimsTokenNeedsRefreshException : Exception
    {
        public ClaimsTokenNeedsRefreshException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
