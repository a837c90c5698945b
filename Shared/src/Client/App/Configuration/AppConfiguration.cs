/*
 * Bundle of platform services the client app uses: settings and secure storage must be given to
 * the constructor, while the other services start as null or default implementations in public
 * fields that can be reassigned.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.FIDO2;

namespace Shared.Client.App.Configuration
{
    public class AppConfiguration
    {
        public readonly ISettingsManager SettingsManager;
        public readonly ISecureStorage SecureStorage;

        /// <summary>
        /// These defaults are created per instance, so each configuration gets its own objects.
        /// </summary>
        public ISystemInformationProvider SystemInformationProvider = new NullSystemInformationProvider();
        public IOnDemandClaimProvider DemandClaimProvider = new DefaultOnDemandClaimProvider();
        public IDeviceScriptHandler DeviceScriptHandler = new NullDeviceScriptHandler();
        public IFIDO2Communication FIDO2Communication = new FIDO2NullCommunication();
        public IPlatformTools PlatformTools = new NullPlatformTools();

        public AppConfiguration(ISettingsManager settingsManager, ISecureStorage secureStorage)
        {
            SettingsManager = settingsManager;
            SecureStorage = secureStorage;
        }
    }
}
