using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Debug;

namespace Stratus.WindowsClient.Application.Interfaces
{
    /// <summary>
    /// Members are listed in the order the applications rely on: SetupLog creates the settings
    /// manager, which CreateConfiguration then uses.
    /// </summary>
    public interface IWindowsApplication
    {
        void SetupLog(LogLevel parsedLogLevel);
        bool UpgradeRequired();
        void PreMigration();
        void PostMigration();
        WindowsLogicConfiguration CreateConfiguration();
        bool CheckUpdateAvailable(IVersionUpdateLogic updateLogic);
        void Start(WindowsLogicConfiguration windowsConfig);
    }
}
