/*
 * Exception whose message ServiceUiHandler logs and reports as the login error when a login
 * action's ServiceResponse throws it.
 */
using System;

namespace Shared.Service.Exceptions
{
    public class ProviderNotSupportedException : Exception
    {
        public ProviderNotSupportedException(string message) : base(message) {}
    }
}
