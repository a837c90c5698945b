/*
 * Pairs an error kind of the generic type with a message text; both are set once by the
 * constructor and are read-only.
 */
namespace Shared.Service
{
    public class ServiceError<TErrorEnum> where TErrorEnum:new()
    {
        public TErrorEnum ErrorType { get; }
        public string ErrorMessage { get; }

        public ServiceError(TErrorEnum errorType, string errorMessage)
        {
            ErrorType = errorType;
            ErrorMessage = errorMessage;
        }
    }
}
