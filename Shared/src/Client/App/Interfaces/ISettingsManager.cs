/*
 * Settings contract: most values are read-write, while TimeoutSettings, DefaultRememberMe,
 * PreferredAuthenticationCertificateName, ScriptsPath and InstallerDownloadTemporaryPath are
 * read-only. SelectedProvider is raw bytes, and Wipe is the only method.
 */
using System;

namespace Shared.Client.App.Interfaces
{
    public interface ISettingsManager
    {
        bool IsService { get; set;}
        TimeoutSettings TimeoutSettings { get; }
        Uri ControllerUrl { get; set; }
        bool DefaultRememberMe { get; }
        byte[] SelectedProvider { get; set; }
        string Profile { get; set; }
        string PreferredAuthenticationCertificateName { get; }
        string ScriptsPath { get; }
        string InstallerDownloadTemporaryPath { get; }
        string DisplayName { get; set; }
        bool AutoStart { get; set; }
        bool AutoSaml { get; set; }
        bool HasPendingVersionUpdate { get; set; }
        void Wipe();
        bool HasUserApproval { get;set; }
        string ManagedAppConfig { get; set; }
    }
}
