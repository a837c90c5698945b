/*
 * Reports every URL as handled without opening anything.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces {
    public class DummyShortcutHandler : IShortcutHandler {
        public bool HandleUrl(string url) => true;
    }
}
