/*
 * Carries the outcome of a FIDO2 operation, pairing a result string with an error code. The error
 * code has predicates that sort codes into invalid-key, PIN-related and retryable groups; any code
 * not named in a predicate makes that predicate return false.
 */
namespace Shared.FIDO2
{
    /// <summary>
    /// Because this is a struct, an unset FIDO2Error holds the enum's default error_code value.
    /// </summary>
    public struct FIDO2Error
    {
        public FIDO2ErrorCode error_code { get; set; }

        public bool IsInvalidKey()
        {
            return error_code == FIDO2ErrorCode.FIDO_ERR_INVALID_CREDENTIAL ||
                   error_code == FIDO2ErrorCode.FIDO_ERR_NO_CREDENTIALS ||
                   error_code == FIDO2ErrorCode.FIDO_ERR_NOT_ALLOWED;
        }

        public bool IsUnlockError()
        {
            return error_code == FIDO2ErrorCode.FIDO_ERR_PIN_REQUIRED ||
                    error_code == FIDO2ErrorCode.PIN_INVALID;
        }

        public bool ShouldRetry()
        {
            // List of errors that should NOT close the communication channel.
            return error_code == FIDO2ErrorCode.FIDO_ERR_TX ||
                    error_code == FIDO2ErrorCode.FIDO_ERR_RX ||
                        error_code == FIDO2ErrorCode.FIDO_ERR_OPERATION_DENIED ||
                    error_code == FIDO2ErrorCode.FIDO_ERR_USER_ACTION_TIMEOUT ||
                    error_code == FIDO2ErrorCode.FIDO_ERR_ACTION_TIMEOUT;
        }
    }

    public class FIDO2Result
    {
        public string Result { get; }
        public FIDO2Error ErrorCode { get; }

        /// <summary>
        /// Nothing ties the two values together; both are stored exactly as given, so a result
        /// string and a failure code may both be present.
        /// </summary>
        public FIDO2Result(string result, FIDO2Error errorCode)
        {
            Result = result;
            ErrorCode = errorCode;
        }
    }
}
