namespace Windows.Shared.Resources
{
    internal static class ServiceConstants
    {
        public const string ServiceKeychainTargetPrefix = "EvsaTixService:";
        public const string PipeServiceName = "evsatix.headless.service";
        public const string PlapPipeServiceName = "evsatix.plap.service";
        /// <summary>
        /// {0} takes the pipe argument, or "global" when no argument is given.
        /// </summary>
        public const string UiPipeServiceNameFormat = "evsatix.ui.{0}";
        public const string UiPlapPipeServiceName = "evsatix.plap.ui";
        /// <summary>
        /// The full client's driver pipe; the proxy does not use it.
        /// </summary>
        public const string VpnPipeName = "evsatixdriver";
        public const string UpdateServicePipeName = "evsatix.updater.service";
        public const string UpdateServiceUiPipeName = "evsatix.updater.ui";
    }
}
