/*
 * Exception types raised by the client logic. ErrorMessageException also wraps its message in a
 * UiError so that callers can show it as either a global or a local error.
 */
using System;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Exceptions
{
    public class VpnDriverMalfunctionException : Exception
    {
        public VpnDriverMalfunctionException(string message) : base(message)
        {
        }
    }

    public class ApiVersionIncompatibleException : Exception
    {
        public ApiVersionIncompatibleException(string message, Exception e) : base(message, e) { }
    }

    public class OnBoardingOtpException : Exception
    {
        public string OtpMessage { get; set; }
    }

    public class ErrorMessageException : Exception
    {
        public readonly UiError UiError;

        /// <summary>
        /// Exactly one of GlobalError and LocalError is filled, and both would hold the same
        /// ErrorMessage built from message. isLocal true fills LocalError; the default fills
        /// GlobalError.
        /// </summary>
        public ErrorMessageException(string message, bool isLocal = false) : base(message)
        {
            ErrorMessage errorMessage = new ErrorMessage(message);
            UiError = new UiError
            {
                GlobalError = isLocal ? null : errorMessage,
                LocalError = isLocal ? errorMessage : null
            };
        }

        public ErrorMessageException(string message, string extraMessage, bool isLocal = false) : this(message, isLocal)
        {
            // Runs after the chained constructor has built UiError, so UiError is never null here.
            UiError.ExtraMessage = extraMessage;
        }
    }
}
