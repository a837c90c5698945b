// Stand-in for the members of the CredentialManagement package that the client calls (the package
// is not served here). On Windows the package keeps credentials in the Windows Credential Manager;
// this one keeps them, per user, in one file encrypted with ProtectedData:
// ~/.local/share/CredentialManagement/credentials.dat (or the folder in STRATUS_CREDENTIALS_DIR).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3
    }

    public enum CredentialType
    {
        None = 0,
        Generic = 1,
        DomainPassword = 2,
        DomainCertificate = 3,
        DomainVisiblePassword = 4
    }

    public class Credential : IDisposable
    {
        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Description { get; set; }
        public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;
        public CredentialType Type { get; set; } = CredentialType.Generic;

        [JsonIgnore]
        public SecureString SecurePassword
        {
            get
            {
                var secure = new SecureString();
                foreach (var character in Password ?? string.Empty)
                {
                    secure.AppendChar(character);
                }
                return secure;
            }
            set { }
        }

        public bool Save()
        {
            CredentialFile.Update(all => all[Target] = this);
            return true;
        }

        public bool Delete()
        {
            var deleted = false;
            CredentialFile.Update(all => deleted = all.Remove(Target));
            return deleted;
        }

        public bool Exists()
        {
            return CredentialFile.Read().ContainsKey(Target);
        }

        public bool Load()
        {
            if (!CredentialFile.Read().TryGetValue(Target, out var stored))
            {
                return false;
            }
            Username = stored.Username;
            Password = stored.Password;
            Description = stored.Description;
            PersistanceType = stored.PersistanceType;
            Type = stored.Type;
            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The credentials whose target matches the filter; a trailing "*" matches any rest.
    /// </summary>
    public class CredentialSet : List<Credential>, IDisposable
    {
        private readonly string _filter;

        public CredentialSet(string filter)
        {
            _filter = filter ?? "*";
        }

        public CredentialSet Load()
        {
            var prefix = _filter.TrimEnd('*');
            var all = _filter.EndsWith("*");
            Clear();
            AddRange(CredentialFile.Read().Values.Where(credential => all ? credential.Target.StartsWith(prefix) : credential.Target == prefix));
            return this;
        }

        public void Dispose()
        {
        }
    }

    internal static class CredentialFile
    {
        private static readonly object Lock = new object();
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("CredentialManagement");

        private static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("STRATUS_CREDENTIALS_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CredentialManagement");
                }
                return Path.Combine(folder, "credentials.dat");
            }
        }

        public static Dictionary<string, Credential> Read()
        {
            lock (Lock)
            {
                if (!File.Exists(FilePath))
                {
                    return new Dictionary<string, Credential>();
                }
                var json = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(FilePath), Entropy, DataProtectionScope.CurrentUser));
                return JsonConvert.DeserializeObject<Dictionary<string, Credential>>(json);
            }
        }

        public static void Update(Action<Dictionary<string, Credential>> change)
        {
            lock (Lock)
            {
                var all = Read();
                change(all);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(all));
                File.WriteAllBytes(FilePath, ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser));
            }
        }
    }
}
