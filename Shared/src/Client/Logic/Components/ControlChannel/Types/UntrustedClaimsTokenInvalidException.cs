/*
 * Exception carrying a message and an inner cause, for an untrusted claims token found invalid.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class UntrustedClaimsTokenInvalidException : Exception
    {
        public UntrustedClaimsTokenInvalidException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
