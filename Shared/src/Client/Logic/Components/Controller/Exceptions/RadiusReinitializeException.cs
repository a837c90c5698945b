/*
 * Wraps a failure with an extra message, taking its own message from the wrapped exception.
 */
using System;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{
    public class RadiusReinitializeException : Exception
    {
        public string ExtraMessage { get; }

        /// <summary>
        /// e is dereferenced for its Message, so it must not be null.
        /// </summary>
        public RadiusReinitializeException(Exception e, string extraMessage) : base(e.Message, e)
        {
            ExtraMessage = extraMessage;
        }
    }
}
