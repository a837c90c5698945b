/*
 * Holds the application identity strings that the registry, credential and certificate settings
 * are built from, and the name and display name of the updater service.
 */
namespace Windows.Shared.Resources
{
    static class ApplicationConstants
    {
        public const string Id = "EvsaTix";
        public const string Executable = "EvsaTix SDP";
        /// <summary>
        /// The registry and credential key ids reuse Id, so renaming Id changes all three.
        /// </summary>
        public const string RegKeyId = Id;
        public const string CredentialKeyId = Id;
        public const string RegistryName = @"Software\\Eldemex\\EvsaTix";
        public const string CertificateStoreName = "EvsaTix";
        public const string UpdaterServiceName = "EvsatixUpdateService";
        public const string UpdaterServiceDisplayName = "EvsaTix SDP Update Service";
    }
}
