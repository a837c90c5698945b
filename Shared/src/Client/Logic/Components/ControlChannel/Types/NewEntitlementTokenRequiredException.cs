/*
 * Exception signalling that a new entitlement token is required; it can be created with or without
 * an inner cause.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class NewEntitlementTokenRequiredException : Exception
    {
        public NewEntitlementTokenRequiredException(string message) : base(message)
        {
        }

        public NewEntitlementTokenRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
