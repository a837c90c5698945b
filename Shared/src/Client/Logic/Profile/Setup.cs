/*
 * Keeps the client's profile state: user approval, display name, stored profile ids and the
 * selected profile. Settings go through the settings manager, and profiles are stored as JSON in
 * secure storage keyed by ExtractedId. Preload should run first so that approval, name and
 * ProfileIds reflect storage. Profiles come from StoreProfile, from TryMigrate converting older
 * single-profile settings, or from SetProfile loading by id. Load failures caused by null,
 * malformed or URL errors are logged and not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using Shared.Client.Url;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Profile
{
    public class Setup
    {
        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;
        private String _displayName;

        /// <summary>
        /// Both conditions are needed; SetupLogic.Process uses this to decide whether login can
        /// start.
        /// </summary>
        public bool Created => UserApproval && SelectedProfile != null;

        public bool UserApproval { get; private set; }

        public String DisplayName
        {
            // Never returns null, so callers see an empty string before any name is set or loaded.
            get => _displayName ?? "";
            private set => _displayName = value;
        }

        public Profile SelectedProfile { get; private set; }

        /// <summary>
        /// Stays null until Preload, TryMigrate or StoreProfile fills it.
        /// </summary>
        public List<string> ProfileIds { get; private set; }

        public Setup(ISettingsManager settingsManager, ISecureStorage secureStorage)
        {
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
        }

        public void ClearProfile()
        {
            SelectedProfile = null;
        }

        /// <summary>
        /// Approval is kept in memory for Created and in settings so that a later Preload restores
        /// it.
        /// </summary>
        public void AcceptUserApproval()
        {
            UserApproval = true;
            _settingsManager.HasUserApproval = true;
        }

        public void UpdateDisplayName(string displayName)
        {
            DisplayName = displayName;
            _settingsManager.DisplayName = displayName;
        }

        /// <summary>
        /// Requires a selected profile. The JSON is stored under the ExtractedId computed after the
        /// change, which depends on the new provider's name.
        /// </summary>
        public void UpdateIdentityProvider(IdentityProvider provider)
        {
            SelectedProfile.UpdateIdentityProvider(provider);
            _secureStorage.StoreProfile(SelectedProfile.ExtractedId, SelectedProfile.ToJsonString());
        }

        public void Preload()
        {
            UserApproval = _settingsManager.HasUserApproval;
            DisplayName = _settingsManager.DisplayName;
            ProfileIds = _secureStorage.FetchProfileIds();
        }

        /// <summary>
        /// Converts the older settings (a controller URL and a binary provider in settings, plus an
        /// optional base64 SPA config in secure storage) into one stored profile. Returns true only
        /// when a profile was built and stored. Returns false when either old setting is missing,
        /// no provider can be found, or a null or format error occurs.
        /// </summary>
        public bool TryMigrate()
        {
            try
            {
                Uri settingsControllerUrl = _settingsManager.ControllerUrl;
                string settingsSpaConfig = _secureStorage.GetSpaConfig();
                // The stored SPA config is base64 of UTF-8 JSON; bad base64 throws
                // FormatException, which the catch below handles.
                string spaConfigData = settingsSpaConfig != null ? Encoding.UTF8.GetString(Convert.FromBase64String(settingsSpaConfig)) : null;
                byte[] savedProviderBinary = _settingsManager.SelectedProvider;

                // The URL and a saved provider are both required; otherwise nothing is migrated
                // and false is returned.
                if (settingsControllerUrl != null && savedProviderBinary != null)
                {
                    // Without a stored config the built-in SPA config is used, though a link's own
                    // config may replace it below.
                    SpaConfig spaConfig = spaConfigData != null ? Serializer.ToObject<SpaConfig>(spaConfigData) : SpaConfig.BuiltIn();
                    IdentityProvider identityProvider = IdentityProvider.ParseIdentityProvider(savedProviderBinary);

                    // Normalizing also splits off any config embedded in the URL and returns it in
                    // urlConfig.
                    settingsControllerUrl = UrlFormatter.NormalizedControllerUrl(settingsControllerUrl.ToString(), out string urlConfig);

                    if (!String.IsNullOrEmpty(urlConfig))
                    {
                        Log.Info("Controller URL is a full profile link.");

                        UrlConfigContract urlConfigContract = UrlFormatter.ParseUrlConfig(urlConfig);

                        // A stored SPA config takes precedence over the link's.
                        if (String.IsNullOrEmpty(spaConfigData) && urlConfigContract.Spa != null)
                        {
                            Log.Debug("Overriding SPA: " + urlConfigContract.Spa.Name);
                            spaConfig = urlConfigContract.Spa;
                        }

                        // A provider is built from the link only when the stored binary gave none.
                        // It is a certificate provider if a preferred authentication certificate
                        // name is set, otherwise a credential provider with a new Credentials
                        // object. The link's name is passed for both name arguments.
                        if (identityProvider == null && !String.IsNullOrEmpty(urlConfigContract.IdentityProviderName))
                        {
                            string providerName = urlConfigContract.IdentityProviderName;

                            if (!String.IsNullOrEmpty(_settingsManager.PreferredAuthenticationCertificateName))
                            {
                                identityProvider =
                                    new CertificateProvider(providerName,
                                        providerName);
                            }
                            else
                            {
                                identityProvider =
                                    new CredentialProvider(providerName, providerName, true, new Credentials());
                            }
                        }
                    }

                    if (identityProvider == null)
                    {
                        Log.Error("Restore invalid profile. No identity provider.");
                        return false;
                    }

                    ControllerUrl controllerUrl = new ControllerUrl(settingsControllerUrl, spaConfig);
                    // Example: host h1 and provider name p1 give the profile name "h1-p1".
                    String profileName = $"{settingsControllerUrl.Host}-{identityProvider.Name}";

                    SelectedProfile = new Profile(profileName, controllerUrl, identityProvider);
                    // The profile is stored before the old settings are cleared, so an exception
                    // while storing leaves the old settings in place.
                    _secureStorage.StoreProfile(SelectedProfile.ExtractedId, SelectedProfile.ToJsonString());
                    _secureStorage.ClearSpaConfig();
                    _settingsManager.ControllerUrl = null;
                    _settingsManager.SelectedProvider = null;
                    ProfileIds = _secureStorage.FetchProfileIds();

                    return true;
                }
            }
            catch (Exception e) when (e is ArgumentNullException || e is FormatException)
            {
                // Only these two exception types are caught here; any other exception reaches the
                // caller.
                Log.Error("Restore invalid profile. " + e.Message + ".");
            }

            return false;
        }

        /// <summary>
        /// Throws from CreateFromJson on malformed stored data; callers filter for the exception
        /// types they expect.
        /// </summary>
        private Profile FetchProfile(String id)
        {
            var json = _secureStorage.LoadProfile(id);
            return Profile.CreateFromJson(json);
        }

        /// <summary>
        /// On a caught load error SelectedProfile keeps its previous value, and the error is only
        /// logged.
        /// </summary>
        public void SetProfile(String id)
        {
            try
            {
                SelectedProfile = FetchProfile(id);
            }
            catch (Exception e) when (e is ArgumentNullException || e is FormatException || e is UrlException)
            {
                Log.Error("Restore invalid profile. " + e.Message + ".");
            }
        }

        public void RemoveProfile(String id)
        {
            _secureStorage.RemoveProfile(id);
        }

        /// <summary>
        /// No per-profile catch is used, so one unreadable profile makes the whole call throw.
        /// </summary>
        private IList<Profile> FetchAllProfiles()
        {
            return _secureStorage
                .FetchProfileIds()
                .Select(id => _secureStorage.LoadProfile(id))
                .Select(Profile.CreateFromJson)
                .ToList();
        }

        /// <summary>
        /// Profiles that fail to parse are skipped, so name clashes are checked only against
        /// readable profiles. The new profile may then be renamed before it is stored under its
        /// ExtractedId, selected, and recorded as the current profile in settings.
        /// </summary>
        private void SafeStoreProfile(Profile newProfile)
        {
            try
            {
                var existingProfiles = new List<Profile>();
                foreach (var id in _secureStorage.FetchProfileIds())
                {
                    try
                    {
                        existingProfiles.Add(FetchProfile(id));
                    }
                    catch (Exception e) when (e is ArgumentNullException || e is FormatException || e is UrlException)
                    {
                        Log.Error("Skipping invalid profile. " + e.Message + ".");
                    }
                }
                RenameIfExists(newProfile, existingProfiles);
                var profileId = newProfile.ExtractedId;
                _secureStorage.StoreProfile(profileId, newProfile.ToJsonString());
                SelectedProfile = newProfile;
                _settingsManager.Profile = profileId;
            }
            catch (Exception e) when (e is ArgumentNullException || e is FormatException || e is UrlException)
            {
                Log.Error("Restore invalid profile. " + e.Message + ".");
            }
        }

        /// <summary>
        /// Renames only when another profile with a different ExtractedId has the same name; a
        /// profile with the same id is simply overwritten in storage. Each pass appends "-1" or
        /// bumps a trailing digit, for at most nine passes. Example: if "h1-p1" and "h1-p1-1" both
        /// exist, "h1-p1" first becomes "h1-p1-1", then "-1" is replaced by "-2", giving "h1-p1-2",
        /// which is free.
        /// </summary>
        private void RenameIfExists(Profile newProfile, IList<Profile> existingProfiles, int tryNumber = 0)
        {
            if (existingProfiles.Any(existingProfile => existingProfile.Name == newProfile.Name && existingProfile.ExtractedId!= newProfile.ExtractedId) && tryNumber <= 8)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(newProfile.Name, @".*-[0-9]$"))
                {
                    newProfile.Name = newProfile.Name.Replace(string.Format("-{0}", tryNumber), string.Format("-{0}", tryNumber + 1));
                }
                else
                {
                    newProfile.Name = newProfile.Name + "-1";
                }

                RenameIfExists(newProfile, existingProfiles, tryNumber + 1);
            }
        }

        /// <summary>
        /// A remember-me capable provider first takes the default from settings. After saving, a
        /// new CA certificate is stored under the controller host, and credentials are removed
        /// unless running as a service. ProfileIds is refreshed last.
        /// </summary>
        public void StoreProfile(String name, ControllerUrl controllerUrl, IdentityProvider identityProvider, String newCertificate)
        {
            if (identityProvider is IRememberMe rememberMeInstance)
            {
                rememberMeInstance.RememberMe = _settingsManager.DefaultRememberMe;
            }

            SafeStoreProfile(new Profile(name, controllerUrl, identityProvider));

            if (newCertificate != null)
            {
                _secureStorage.StoreCaCertificate(controllerUrl.Url.Host, newCertificate);
            }

            if (!_settingsManager.IsService)
            {
                _secureStorage.RemoveCredentials();
            }

            ProfileIds = _secureStorage.FetchProfileIds();
        }

        /// <summary>
        /// Compares the full Uri and the provider's Name, returning the first match or null; an
        /// unreadable stored profile makes it throw.
        /// </summary>
        public Profile FindProfile(Uri controllerUrl, string identityProviderName)
        {
            foreach(var profile in FetchAllProfiles())
            {
                if (profile.ControllerUrl.Url.Equals(controllerUrl) && profile.IdentityProvider.Name == identityProviderName)
                {
                    return profile;
                }
            }

            return null;
        }

        /// <summary>
        /// Requires a selected profile; only remember-me providers are changed and re-stored.
        /// </summary>
        public void ClearRememberMe()
        {
            var currentProvider = SelectedProfile.IdentityProvider;

            if (currentProvider is IRememberMe rememberMeProvider)
            {
                rememberMeProvider.RememberMe = false;
                UpdateIdentityProvider(currentProvider);
            }
        }
    }
}
