using System.IO;
using System.Security.Cryptography;
using System.Text;
using Optional;
using Optional.Unsafe;
using Shared.Utility;
using Json = Shared.Utility.Json;

namespace Stratus.WindowsClient.SettingsManagement.ProfileStorage
{
    /// <summary>
    /// Generic Profile Manager used for reading and writing encrypted block of data to disk 
    /// </summary>
    public class ProfileManager
    {
        // Entropy is required when encrypting and decrypting, any binary data that can be used as a key.
        private const string StorageEntropy = "STORAGE_ENTROPY_PLACEHOLDER";
        /// <summary>
        /// Must point to a file path, because its directory is created from it.
        /// </summary>
        private readonly string _dataPath;

        /// <param name="filePath">Where the encrypted data will be written to and read from</param>
        public ProfileManager(string filePath)
        {
            _dataPath = filePath;
        }

        /// <summary>
        /// A path with no directory part makes GetDirectoryName return null, and CreateDirectory
        /// then throws.
        /// </summary>
        private void CreatePathIfNotExists()
        {
            if (File.Exists(_dataPath))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_dataPath));
            File.Create(_dataPath).Close();
        }

        /// <summary>
        /// This has a side effect: it creates the directory and an empty file if they are missing.
        /// CanRead does the same.
        /// </summary>
        public bool CanWrite()
        {
            CreatePathIfNotExists();
            return File.Exists(_dataPath);
        }

        public bool CanRead()
        {
            CreatePathIfNotExists();
            return File.Exists(_dataPath);
        }

        public bool StoreProtectedData(ProfilesDataContract profilesDataContract)
        {
            // The file must already exist, normally created through CanWrite or CanRead. Otherwise
            // nothing is written.
            if (!File.Exists(_dataPath))
            {
                return false;
            }

            var json = Json.Serializer.ToJson(profilesDataContract);
            var data = Encoding.UTF8.GetBytes(json);
            // The entropy must be identical for Protect and Unprotect. Changing it makes existing
            // files unreadable.
            var entropy = Encoding.UTF8.GetBytes(StorageEntropy);

            // Encrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted only by the same current user.
            var encryptedData = ProtectedData.Protect(data, entropy, DataProtectionScope.CurrentUser);
            // FileMode.Open writes from offset 0 over the old content.
            using var writer = File.Open(_dataPath, FileMode.Open);
            writer.Write(encryptedData, 0, encryptedData.Length);
            // This truncates leftover bytes. For example, when 200 bytes replace 300, bytes
            // 200–299 would otherwise remain and make Unprotect fail.
            writer.SetLength(encryptedData.Length);
            return true;
        }

        public Optional.Option<ProfilesDataContract> ReadProtectedData()
        {
            if (!File.Exists(_dataPath))
            {
                return Option.None<ProfilesDataContract>();
            }

            using var reader = File.Open(_dataPath, FileMode.Open);
            // A freshly created empty file reads as no data, not as an error.
            if (reader.Length == 0)
            {
                return Option.None<ProfilesDataContract>();
            }

            using var tempStream = new MemoryStream();
            {
                // Copies the whole file in 512-byte chunks.
                var dataBuffer = new byte[512];
                int bytesRead;
                while ((bytesRead = reader.Read(dataBuffer, 0, dataBuffer.Length)) > 0)
                {
                    tempStream.Write(dataBuffer, 0, bytesRead);
                }
            }

            var encryptedData = tempStream.ToArray();
            var entropy = Encoding.UTF8.GetBytes(StorageEntropy);

            // Decrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted only by the same current user.
            var data = ProtectedData.Unprotect(encryptedData, entropy, DataProtectionScope.CurrentUser);
            var profilesDataContract = Json.Serializer.ToObject<ProfilesDataContract>(Encoding.UTF8.GetString(data));
            return Option.Some(profilesDataContract);
        }
    }
}
