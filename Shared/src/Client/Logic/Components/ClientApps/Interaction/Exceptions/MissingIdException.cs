/*
 * Signals that no stored client app has the requested Id.
 */
using System;

namespace Shared.Client.Logic.Components.ClientApps.Interaction.Exceptions
{
    public class MissingIdException : Exception
    {
        public MissingIdException(string message) : base(message)
        {
        }
    }
}
