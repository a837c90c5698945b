/*
 * A message-of-the-day item that is handed on as an IConsumable, with a flag for full-screen
 * display.
 */
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Message of the day consumable
    /// </summary>
    public class MotdConsumable : IConsumable
    {
        /// <summary>
        /// Full-screen display can only be set through this factory, because the setter is private.
        /// </summary>
        public static MotdConsumable GetFullScreen(string message)
        {
            return new MotdConsumable(message)
            {
                ShowFullscreen = true
            };
        }

        public MotdConsumable(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public bool ShowFullscreen { get; private set; }
    }
}
