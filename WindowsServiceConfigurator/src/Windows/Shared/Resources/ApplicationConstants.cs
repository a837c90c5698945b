/*
 * Holds fixed identifiers shared across the Windows code: the application id, the executable name,
 * registry and credential keys, the certificate store and the update service names. Program passes
 * Id to ProgramPaths.GetLogsPath to place its log file.
 */
namespace Windows.Shared.Resources
{
    internal static class ApplicationConstants
    {
        public const string Id = "EvsaTix";
        public const string Executable = "EvsaTix SDP";
        public const string RegKeyId = "EvsaTix";
        public const string CredentialKeyId = "EvsaTix";
        public const string RegistryName = @"Software\\Eldemex\\EvsaTix";
        public const string CertificateStoreName = "EvsaTix";
        public const string UpdaterServiceName = "EvsatixUpdateService";
        public const string UpdaterServiceDisplayName = "EvsaTix SDP Update Service";
    }
}
