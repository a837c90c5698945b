using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui;
using Stratus.WindowsClient.SettingsManagement;

namespace Stratus.WindowsClient.Application
{
    /// <summary>
    /// Holds the objects built by CreateConfiguration; ConfiguratorManager is not set by either
    /// application shown.
    /// </summary>
    public class WindowsLogicConfiguration
    {
        public IVersionUpdateLogic VersionUpdateLogic { get; set; }
        public ActionCenter ActionCenter { get; set; }
        public AppConfiguration AppConfiguration { get; set; }
        public LogicFactory LogicFactory { get; set; }
        public IConfiguratorManager ConfiguratorManager { get; set; }
        public SecureStorage SecureStorage { get; set; }

    }
}
