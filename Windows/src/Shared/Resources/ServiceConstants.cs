/*
 * Names the keychain target prefix and the pipes used by the headless service, the user interface,
 * the driver and the updater.
 */
namespace Windows.Shared.Resources
{
    static class ServiceConstants
    {
        public const string ServiceKeychainTargetPrefix = ApplicationConstants.Id + "Service:";
        public const string PipeServiceName = "evsatix.headless.service";
        public const string PlapPipeServiceName = "evsatix.plap.service";
        /// <summary>
        /// A string.Format pattern whose {0} makes each user interface pipe name distinct.
        /// </summary>
        public const string UiPipeServiceNameFormat = "evsatix.ui.{0}";
        public const string UiPlapPipeServiceName = "evsatix.plap.ui";
        public const string VpnPipeName = "evsatixdriver";
        public const string UpdateServicePipeName = "evsatix.updater.service";
        public const string UpdateServiceUiPipeName = "evsatix.updater.ui";
    }
}
