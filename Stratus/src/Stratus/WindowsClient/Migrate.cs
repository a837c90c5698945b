/*
 * Moves settings, certificates and saved credentials kept under older names to the places the
 * current client reads. PreMigration starts each task on the thread pool and waits for all of
 * them. The application variant also copies the newest per-user configuration folder of an older
 * service install when the current one is missing. The certificate and credential tasks write the
 * new copy before removing the old one, and the tasks share no state.
 */
using Torlavio.Stratus.WindowsClient.Properties;
using CredentialManagement;
using Microsoft.Win32;
using Shared.Debug;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Windows.Shared.SettingsManagement;


namespace Stratus.WindowsClient {
    internal static class Migrate {
        /// <summary>
        ///     enumerates <see cref="MigrateType.Application"/> or <see cref="MigrateType.System"/>
        ///     <para> - runs all pre-migration tasks</para>
        /// </summary>
        /// <param name="migrateType">enumerates <see cref="MigrateType.Application"/> or <see cref="MigrateType.System"/></param>
        internal static void PreMigration(MigrateType migrateType) {
            Log.Debug("Starting pre-migration tasks");
            List<Task> migrateTasks = new List<Task>();

            TaskFactory tasks = new TaskFactory();
            // Only the application run copies the configuration folder; the system run adds
            // nothing here and goes on to the two tasks both kinds share.
            switch (migrateType) {
                case MigrateType.Application:
                    migrateTasks.Add(tasks.StartNew(MoveEvsaTixConfigFromNetFrameworkToNetCore));
                    break;
                case MigrateType.System:
                    break;
            }


            migrateTasks.Add(tasks.StartNew(MigrateCertificateFolderFromTorlavioToEvsaTix));
            migrateTasks.Add(tasks.StartNew(MigrateKeychainTargetToEldemex));
            // Blocks until every task ends, so callers see a finished migration; an exception
            // escaping any task is rethrown here inside an AggregateException.
            Task.WaitAll(migrateTasks.ToArray());
        }

        /// <summary>
        ///     Migrate the EvsaTix config if users previously have EvsaTix SDP Client installed
        /// </summary>
        private static void MoveEvsaTixConfigFromNetFrameworkToNetCore() {
            Log.Debug("Migrating EvsaTix config from '.NET Framework' to '.NET Core'");


            string configFilePath = GetDefaultExeConfigPath(ConfigurationUserLevel.PerUserRoamingAndLocal);
            DirectoryInfo configDir = new DirectoryInfo(configFilePath).Parent?.Parent;
            if (configDir == null) {
                Log.Error($"Invalid config file path '{configFilePath}'");
                return;
            }

            // An existing target means settings are already in place, so nothing is copied over
            // them.
            if (Directory.Exists(configDir.FullName)) {
                Log.Debug($"Configuration already exists, skipping migration");
                return;
            }


            // The folder above the install folder holds the sibling install folders searched
            // below.
            DirectoryInfo migratePath = configDir.Parent;
            if (migratePath == null) {
                Log.Error($"Invalid configuration base '{configDir.FullName}'");
                return;
            }

            string targetPath = configDir.FullName;
            List<DirectoryInfo> searchDirectories;
            try {
                Log.Debug("Find migration directories");
                searchDirectories = new List<DirectoryInfo>(migratePath.GetDirectories());
            } catch (DirectoryNotFoundException) {
                return;
            } catch (Exception e) when (e is ArgumentException || e is UnauthorizedAccessException) {
                Log.Warn($"Unable to retrieve directories during migration. '{e.Message}'");
                return;
            }

            if (searchDirectories.Count == 0) {
                Log.Debug("No directories to migrate found");
                return;
            }

            // maxVersion starts null, and a Version compared with null by <= gives false, so the
            // first version found is always taken.
            Version maxVersion = null;
            DirectoryInfo maxLogPathDir = null;
            foreach (DirectoryInfo dir in searchDirectories) {
                string originalDir = dir.FullName;

                try {
                    if (!dir.Name.StartsWith("EvsaTix_SDP_Service.exe_Url")) {
                        continue;
                    }

                    DirectoryInfo versionDir = GetMaxVersionInDirs(dir.GetDirectories());
                    if (versionDir == null) {
                        continue;
                    }

                    // The name already parsed in GetMaxVersionInDirs, so this constructor does not
                    // throw here.
                    Version version = new Version(versionDir.Name);
                    if (version <= maxVersion) {
                        continue;
                    }

                    maxVersion = version;
                    maxLogPathDir = versionDir;
                } catch (Exception e) when (e is ArgumentException || e is UnauthorizedAccessException) {
                    Log.Warn($"Directory '{originalDir}' failed to migrate '{e.StackTrace}'");
                }
            }

            if (maxLogPathDir == null) {
                Log.Debug("Unable to migrate client configuration - no version folder found");
                return;
            }

            // The whole install folder above the winning version folder is copied, so any other
            // version folders in it come along.
            string sourcePath = maxLogPathDir?.Parent?.FullName;

            if (string.IsNullOrEmpty(sourcePath)) {
                Log.Debug("Unable to migrate client configuration - invalid version directory ");
                return;
            }

            CopyFolder(sourcePath, targetPath);
        }

        /// <summary>
        ///     Iterate the directories and find the directory with the highest version
        /// </summary>
        /// <param name="directories"></param>
        /// <returns></returns>
        public static DirectoryInfo GetMaxVersionInDirs(IEnumerable<DirectoryInfo> directories) {
            // Names that are not versions are ignored; empty or all-invalid input returns null,
            // and among equal versions the first one seen is kept.
            Version maxVersion = null;
            DirectoryInfo current = null;
            foreach (var d in directories) {
                if (!Version.TryParse(d.Name, out var v) || v <= maxVersion) {
                    continue;
                }

                maxVersion = v;
                current = d;
            }

            return current;
        }

        /// <summary>
        /// When the configuration file cannot be read, the exception still carries its path, so the
        /// caller gets a path either way.
        /// </summary>
        private static string GetDefaultExeConfigPath(ConfigurationUserLevel userLevel) {
            try {
                Configuration config = ConfigurationManager.OpenExeConfiguration(userLevel);
                string configPath = config.FilePath;
                return configPath;
            } catch (ConfigurationException e) {
                return e.Filename;
            }
        }

        /// <summary>
        /// Copies files, then recurses into subfolders; each file or subfolder failure is logged
        /// and skipped so the rest still copy. File.Copy does not overwrite, so a file already in
        /// the target stays and its error is logged.
        /// </summary>
        private static void CopyFolder(string sourceDir, string targetDir) {
            try {
                Directory.CreateDirectory(targetDir);
            } catch (Exception e) {
                Log.Dump($"Error copying folder '{e.Message}'");
                return;
            }


            foreach (string file in Directory.GetFiles(sourceDir)) {
                try {
                    File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));
                } catch (Exception e) {
                    Log.Dump($"Error copying file '{e.Message}'");
                }
            }

            foreach (string subSourceDir in Directory.GetDirectories(sourceDir)) {
                try {
                    CopyFolder(subSourceDir, Path.Combine(targetDir, Path.GetFileName(subSourceDir)));
                } catch (Exception e) {
                    Log.Dump($"Error copying folder '{e.Message}'");
                }
            }
        }

        /// <summary>
        ///     Migrate the certificate folder from Torlavio\ to EvsaTix\
        /// </summary>
        private static void MigrateCertificateFolderFromTorlavioToEvsaTix() {
            Log.Debug("Migrate certificate folders");
            // The registry key shows whether the old store exists; opening a store read-write by
            // name would create it, so the check comes first.
            RegistryQuery registryQuery = new RegistryQuery(@"HKCU\Software\Microsoft\SystemCertificates\Torlavio\");
            if (!RegistryManager.RegKeyExists(registryQuery, RegistryView.Default)) {
                return;
            }

            X509Store oldStore = new X509Store("Torlavio", StoreLocation.CurrentUser);
            X509Store newStore = new X509Store("EvsaTix", StoreLocation.CurrentUser);
            try {
                oldStore.Open(OpenFlags.ReadWrite);
                newStore.Open(OpenFlags.ReadWrite);

                // The new store is filled and closed before the old one is emptied, so an error
                // while adding leaves every certificate in the old store; the registry key is
                // removed only after both steps succeed.
                newStore.AddRange(oldStore.Certificates);
                newStore.Close();
                oldStore.RemoveRange(oldStore.Certificates);
                oldStore.Close();
                RegistryManager.RemoveRegSubkey(registryQuery, RegistryView.Default);
            } catch (Exception e) {
                Log.Warn("Failed to migrate certificate folder. '" + e.Message + "'");
            }
        }


        /// <summary>
        /// Renames any credentials saved with old prefix to new prefix
        /// </summary>
        private static void MigrateKeychainTargetToEldemex() {
            MigrateKeychainTarget("EvsaTixXDP:", "EvsaTixSDP:");
        }

        /// <summary>
        /// Rename credentials with old target name
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        private static void MigrateKeychainTarget(string oldName, string newName) {
            Log.Debug("Migrate keychain");
            try {
            // The trailing asterisk loads every credential whose target starts with oldName.
            using (CredentialSet oldCreds = new CredentialSet(oldName + "*")) {
                oldCreds.Load();

                Parallel.ForEach(oldCreds, (credential, state) => {
                    // Replace changes every occurrence, so EvsaTixXDP:host becomes
                    // EvsaTixSDP:host.
                    string renamedTarget = credential.Target.Replace(oldName, newName);
                    Log.Info($"Renaming credential '${credential.Target}' to '${renamedTarget}'.");
                    // The copy is saved before the original is deleted, so a failed save keeps the
                    // old credential; an exception in any iteration reaches the catch below as an
                    // AggregateException.
                    using (Credential newKey = CloneCredential(credential, renamedTarget)) {
                        newKey.Save();
                    }

                    credential.Delete();
                });
            }
            } catch (Exception e) {
                Log.Warn("Failed to migrate keychain. '" + e.Message + "'");
            }
        }

        /// <summary>
        /// Clones an already existing credential under new target name.
        /// </summary>
        /// <param name="original">Original credential to be cloned</param>
        /// <param name="target">New credential name</param>
        /// <returns></returns>
        private static Credential CloneCredential(Credential original, string target) {
            // Every field is copied from the original except Target.
            return new Credential {
                Description = original.Description,
                Password = original.Password,
                PersistanceType = original.PersistanceType,
                SecurePassword = original.SecurePassword,
                Target = target,
                Type = original.Type,
                Username = original.Username
            };
        }
    }
}
