/*
 * Exception carrying a message and an inner cause, for when a new claims token is required.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class NewClaimsTokenRequiredException : Exception
    {
        public NewClaimsTokenRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
