/*
 * Names the pipes and keychain prefix used between the service, UI, driver and updater processes.
 */
namespace Windows.Shared.Resources
{
    internal static class ServiceConstants
    {
        public const string ServiceKeychainTargetPrefix = "EvsaTixService:";

        /// <summary>
        /// Program connects to PlapPipeServiceName when the registry plap flag equals 1 and to this
        /// name otherwise.
        /// </summary>
        public const string PipeServiceName = "evsatix.headless.service";
        public const string PlapPipeServiceName = "evsatix.plap.service";

        /// <summary>
        /// A string.Format template; with the argument "3" it yields the name ending in ".ui.3".
        /// </summary>
        public const string UiPipeServiceNameFormat = "evsatix.ui.{0}";
        public const string UiPlapPipeServiceName = "evsatix.plap.ui";

        public const string VpnPipeName = "evsatixdriver";

        public const string UpdateServicePipeName = "evsatix.updater.service";
        public const string UpdateServiceUiPipeName = "evsatix.updater.ui";
    }
}
