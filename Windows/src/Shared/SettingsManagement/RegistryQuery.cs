using System;
using System.Linq;
using Microsoft.Win32;

namespace Windows.Shared.SettingsManagement
{
    /// <summary>
    /// A registry value named by its path, "HKLM\Key\...\ValueName"; a path that ends in "\"
    /// names a key only.
    /// </summary>
    public class RegistryQuery
    {
        public RegistryQuery(string path)
        {
            Path = path;
            var parts = path.Split('\\');
            Hive = ToHive(parts[0]);
            ValueName = parts.Last();
            SubKey = string.Join("\\", parts.Skip(1).Take(parts.Length - 2).Where(part => part.Length > 0));
        }

        public string Path { get; }
        public RegistryHive Hive { get; }
        public string SubKey { get; }
        public string ValueName { get; }

        /// <summary>
        /// The whole path below the hive, read as a key.
        /// </summary>
        public string KeyPath => ValueName.Length == 0 ? SubKey : SubKey + "\\" + ValueName;

        private static RegistryHive ToHive(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    return RegistryHive.LocalMachine;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    return RegistryHive.CurrentUser;
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    return RegistryHive.ClassesRoot;
                case "HKU":
                case "HKEY_USERS":
                    return RegistryHive.Users;
                default:
                    throw new ArgumentException($"Unknown registry hive in '{name}'");
            }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
