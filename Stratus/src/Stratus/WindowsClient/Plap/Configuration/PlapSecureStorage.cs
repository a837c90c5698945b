/*
 * Keeps credentials only in memory and hands each stored value out once. These overrides do not
 * call the base class, so fetching, storing and removing never touch the base storage.
 */
using Shared.Client.Tokens;
using Shared.Cryptography.Interface.Certificate;
using Stratus.WindowsClient.SettingsManagement;

namespace Stratus.WindowsClient.Plap.Configuration
{
    public class PlapSecureStorage : SecureStorage
    {
        /// <summary>
        /// This is the shared placeholder meaning "no credentials held"; fetching and removing both
        /// reset the field to it.
        /// </summary>
        private static readonly Credentials NullCredentials = new Credentials("", "");
        private Credentials _credentials = NullCredentials;

        public PlapSecureStorage(ICertificateManager certificateManager, Keychain keychain) : base(certificateManager, keychain)
        {
        }

        public override Credentials FetchCredentials()
        {
            // Fetching consumes the value; for example, after storing A, the first fetch returns A
            // and the second returns the placeholder.
            var creds = _credentials;
            _credentials = NullCredentials;
            return creds;
        }

        public override void StoreCredentials(Credentials credentials)
        {
            // A new store replaces any earlier value that was never fetched.
            _credentials = credentials;
        }

        public override void RemoveCredentials()
        {
            _credentials = NullCredentials;
        }
    }
}
