/*
 * Exception type for a failed operation; the two-argument constructor keeps the underlying
 * exception as InnerException.
 */
using System;

namespace Shared.Base.Exceptions
{
    public class OperationFailedException : Exception
    {
        public OperationFailedException(string message) : base(message)
        {
        }

        public OperationFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
        
    }
}
