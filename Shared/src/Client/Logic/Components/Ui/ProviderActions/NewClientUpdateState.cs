/*
 * String constants naming states of the new client update prompt: informed, confirmed, show-link.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public static class NewClientUpdateState
    {
        public const string Informed = "informed";
        public const string Confirmed = "confirmed";
        public const string ShowLink = "show-link";
    }
}
