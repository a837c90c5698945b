/*
 * Single method taking a URL string and returning a bool.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IShortcutHandler
    {
        bool HandleUrl(string url);
    }
}
