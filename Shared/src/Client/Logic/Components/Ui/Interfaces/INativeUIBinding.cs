/*
 * Calls into the platform's native UI: opening UI communication, menu and navigation bar control,
 * status text, OTP app and scanner intents, and sending logs. Can checks pair with their Launch
 * calls.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface INativeUIBinding
    {
        void UICommunicationOpen();
        void ShowMenu();
        void UpdateStatus(string status);
        bool HasOtpApp();
        bool CanLaunchOtpIntent(string intent);
        void LaunchOtpIntent(string intent);
        bool CanLaunchScannerIntent();
        void LaunchScannerIntent();
        void HideNavigationBar();
        void ShowNavigationBar(string heading, string prevPage, string helpPage, bool showBackButton, bool showCloseButton, bool disableBackButton);
        void SendLog();
    }
}
