/*
 * Immutable pair of a result and an exception; a non-null Exception marks the request as failed.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class AsyncRequestResult<T>
    {
        public readonly Exception Exception;
        public readonly T Result;

        public AsyncRequestResult(T result, Exception exception)
        {
            Result = result;
            Exception = exception;
        }
    }
}
