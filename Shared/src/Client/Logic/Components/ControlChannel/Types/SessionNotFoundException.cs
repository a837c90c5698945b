/*
 * Exception with no message or inner cause, for a session that was not found.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class SessionNotFoundException : Exception
    {
        public SessionNotFoundException()
        {
        }
    }
}
