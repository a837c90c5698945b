using System.Reflection;
using Shared.Cryptography;
using Shared.Debug;

namespace Windows.Shared.Updater
{
    /// <summary>
    /// Checks that an installer is signed with the same certificate as the running program.
    /// </summary>
    public static class Verification
    {
        public static bool VerifyCert(string filePath)
        {
            var signedProgramPath = Assembly.GetEntryAssembly()?.Location;
            var fileCertificate = CertificateExtensions.GetAppCertificate(filePath);
            var programCertificate = signedProgramPath == null ? null : CertificateExtensions.GetAppCertificate(signedProgramPath);
            if (fileCertificate == null || programCertificate == null)
            {
                Log.Warn($"'{filePath}' or the program is not signed.");
                return false;
            }
            return fileCertificate.GetSha2Thumbprint() == programCertificate.GetSha2Thumbprint();
        }
    }
}
