namespace Windows.Shared.Resources
{
    /// <summary>
    /// Several of these names share the value "EvsaTix", and the same value also appears as a
    /// literal elsewhere, so renaming one must be done in both places.
    /// </summary>
    internal static class ApplicationConstants
    {
        public const string Id = "EvsaTix";
        public const string Executable = "EvsaTix SDP";
        public const string RegKeyId = "EvsaTix";
        public const string CredentialKeyId = "EvsaTix";
        /// <summary>
        /// The doubled backslashes are escapes that remain in the resulting string.
        /// </summary>
        public const string RegistryName = "Software\\\\Eldemex\\\\EvsaTix";
        public const string CertificateStoreName = "EvsaTix";

        public const string UpdaterServiceName = "EvsatixUpdateService";
        public const string UpdaterServiceDisplayName = "EvsaTix SDP Update Service";
    }
}
