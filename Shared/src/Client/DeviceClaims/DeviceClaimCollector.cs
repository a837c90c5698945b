/*
 * Builds the claim set a device reports. GetSystemClaims merges the platform's custom information
 * with fixed claims (admin, version, OS, locale, firewall, MAC addresses, local IPs and client
 * type) into a ComparableDictionary. RenewAndMigrateClaims puts that set in a fresh
 * UntrustedClaimsToken and carries over selected keys from the previous token.
 * GetOnDemandClaimValue maps a command string to one IOnDemandClaimProvider call.
 * ProcessManagedAppConfig parses a provisioned JSON string, applies its controller URL and stores
 * the string in ISettingsManager; ManagedAppConfigDeviceClaims later reads the stored string back
 * and exposes its non-"ag_" entries as claims.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Utility.Json;
using Log = Shared.Debug.Log;

namespace Shared.Client.DeviceClaims
{
    /// <summary>
    /// Collects common client 'static' claims, OS, locale etc
    /// In addition, serves internal on-demand claims such at 'file exists' and potentially more
    /// <seealso cref="Shared.Client.DeviceClaims.Interfaces.IOnDemandClaimProvider"/>
    /// </summary>
    public static class DeviceClaimCollector
    {
        const string NameAdminClaim = "isUserAdmin";
        const string NameClientVersion = "clientVersion";
        const string NameOs = "os";
        const string NameLocale = "language";
        const string NameFirewallEnabled = "isFirewallEnabled";
        const string NameMacAddresses = "macAddresses";
        const string NameClientIps = "clientIPs";
        const string NameService = "isService";
        const string NameClientType = "clientType";
        /// <summary>
        /// Reserved keys inside the managed app config JSON. Both start with "ag_", so
        /// ManagedAppConfigDeviceClaims keeps them out of the claims it returns, and
        /// ProcessManagedAppConfig reads the controller URL from the second one.
        /// </summary>
        public static string ManagedAppConfigMainKey = "ag_config";
        public static string ManagedAppConfigControllerUrl = "ag_url";

        /// <summary>
        /// Claim keys copied from the previous token into a renewed one. Every other old claim is
        /// dropped and rebuilt from current system information.
        /// </summary>
        private static readonly List<string> MigrateKeys = new List<string>
        {
            "reason"
        };

        /// <summary>
        /// Headless, Sso and Iot count as services, and any other client type gives false. The set
        /// is rebuilt on each call.
        /// </summary>
        public static bool IsService(this ClientType clientType)
        {
            var serviceTypes = new HashSet<ClientType>
            {
                ClientType.Headless,
                ClientType.Sso,
                ClientType.Iot
            };
            return serviceTypes.Contains(clientType);
        }


        /// <summary>
        /// Collect common 'static' system claims
        /// </summary>
        /// <param name="systemInformationProvider">Platform specific provider of system information</param>
        /// <param name="clientType">Tells what kind of client are we, Headless, Desktop, Sso etc.</param>
        /// <returns>Dictionary of claims</returns>
        public static ComparableDictionary GetSystemClaims(
            this ISystemInformationProvider systemInformationProvider,
            ClientType clientType
        )
        {
            // The provider's dictionary is the base, and the fixed claims are added to it with
            // Add, which throws if the custom information already uses one of the fixed names.
            // Nothing in this method is caught, so a failing provider call propagates to the
            // caller.
            var customClaims = systemInformationProvider.GetCustomSystemInformation()
                               ?? new Dictionary<string, object>();

            var isAdmin = systemInformationProvider.IsAdmin();
            customClaims.Add(NameAdminClaim, isAdmin);

            var clientVersion = systemInformationProvider.GetClientVersion();
            customClaims.Add(NameClientVersion, clientVersion);

            var os = systemInformationProvider.OsInformation;
            customClaims.Add(NameOs, os);

            var locale = systemInformationProvider.GetLocale();
            customClaims.Add(NameLocale, locale);

            var isFirewallEnabled = systemInformationProvider.IsFirewallEnabled();
            customClaims.Add(NameFirewallEnabled, isFirewallEnabled);

            var macAddresses = systemInformationProvider.MacAddresses;
            customClaims.Add(NameMacAddresses, macAddresses);

            // MAC addresses come from the provider, but IPs are read here from the local network
            // interfaces.
            customClaims.Add(NameClientIps, GetClientIps());

            // The enum name is lower-cased, so ClientType.Headless becomes "headless". isService
            // is derived from the same value.
            customClaims.Add(NameClientType, clientType.ToString().ToLower());
            customClaims.Add(NameService, clientType.IsService());

            return new ComparableDictionary(customClaims);
        }


        /// <summary>
        /// Collect on-demand 'dynamic' system claims
        /// </summary>
        /// <param name="onDemandClaimProvider">Platform specific provider of OnDemandClaims</param>
        /// <param name="onDemandClaim">Requested 'command' and its parameters
        /// <seealso cref="OnDemandClaimContract"/>
        /// </param>
        /// <returns>Claim value as object</returns>
        public static object GetOnDemandClaimValue(
            this IOnDemandClaimProvider onDemandClaimProvider,
            OnDemandClaimContract onDemandClaim)
        {
            try
            {
                // An unknown command falls through to default and also yields null, so null covers
                // both an unknown command and a failure.
                switch (onDemandClaim.Command)
                {
                    case "fileExists":
                        // Parameters are read by key inside the try. A missing "path" or "name"
                        // entry, or any exception from the provider, is caught below, logged as a
                        // warning with the claim name, and becomes null.
                        return onDemandClaimProvider.FileExists(onDemandClaim.Parameters["path"]);
                    case "fileSize":
                        return onDemandClaimProvider.FileSize(onDemandClaim.Parameters["path"]);
                    case "fileCreated":
                        return onDemandClaimProvider.FileCreated(onDemandClaim.Parameters["path"]);
                    case "fileUpdated":
                        return onDemandClaimProvider.FileUpdated(onDemandClaim.Parameters["path"]);
                    case "fileVersion":
                        return onDemandClaimProvider.FileVersion(onDemandClaim.Parameters["path"]);
                    case "fileSha512":
                        return onDemandClaimProvider.FileSHA512(onDemandClaim.Parameters["path"]);
                    case "processRunning":
                        return onDemandClaimProvider.ProcessRunning(onDemandClaim.Parameters["name"]);
                    case "processList":
                        return onDemandClaimProvider.ProcessList();
                    case "serviceRunning":
                        return onDemandClaimProvider.ServiceRunning(onDemandClaim.Parameters["name"]);
                    case "serviceList":
                        return onDemandClaimProvider.ServiceList();
                    case "regExists":
                        return onDemandClaimProvider.RegExists(onDemandClaim.Parameters["path"]);
                    case "regQuery":
                        return onDemandClaimProvider.RegQuery(onDemandClaim.Parameters["path"]);
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.Warn(
                    $"On-demand claim '{onDemandClaim.ClaimName}' retrieval failed with error. Reason: {exception.Message}");
            }


            return null;
        }

        public static UntrustedClaimsToken RenewAndMigrateClaims(
            this ISystemInformationProvider systemInformationProvider,
            UntrustedClaimsToken oldToken,
            ClientType clientType
        )
        {
            // The new token starts from freshly collected system claims, so values such as IPs or
            // firewall state reflect the machine now rather than the old token.
            var token = new UntrustedClaimsToken();
            var systemClaims = GetSystemClaims(systemInformationProvider, clientType);
            token.AddClaims(systemClaims);

            foreach (string key in MigrateKeys)
            {
                // Only keys present in the old token are copied. An absent "reason" is simply left
                // out of the new token.
                if (oldToken.Plain.ContainsKey(key))
                {
                    // there is --on purpose-- no exception handling because we want to fail hard if that ever happens
                    token.AddClaim(key, oldToken.Plain[key]);
                }
            }

            return token;
        }

        private static ComparableList GetClientIps()
        {
            var ipAddresses = new List<string>();

            try
            {
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        ipAddresses.AddRange(networkInterface.GetIPProperties().UnicastAddresses
                            .Where(ipInfo => !ipInfo.Address.IsIPv6LinkLocal
                                             && !IPAddress.IsLoopback(ipInfo.Address)
                                             && !ipInfo.Address.ToString().StartsWith("169.254."))
                            .Select(ipInfo => ipInfo.Address.ToString())
                        );
                    }
                }
            }
            catch (NetworkInformationException networkException)
            {
                // A NetworkInformationException occurs if an error was occurred while calling to a native networking API
                Log.Error(
                    $"Unable to get client IPs for device claims: {networkException.InnerException?.Message ?? networkException.Message}");
            }

            // Distinct removes an address reported by more than one interface. If enumeration
            // failed part-way, the addresses gathered before the failure are still returned.
            return new ComparableList(ipAddresses.Distinct().ToList());
        }

        /// <summary>
        /// Unlike GetClientIps, interfaces are not filtered by operational status, so disconnected
        /// adapters still contribute. Entries with an empty physical address and loopback
        /// interfaces are skipped, duplicates are removed, and a native API failure yields an empty
        /// list.
        /// </summary>
        public static ComparableList GetMacAddresses()
        {
            try
            {
                return new ComparableList(NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => !string.IsNullOrEmpty(nic.GetPhysicalAddress().ToString()) &&
                                  nic.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(nic => nic.GetPhysicalAddress().ToString()).Distinct().ToList());
            }
            catch (NetworkInformationException networkException)
            {
                // A NetworkInformationException occurs if an error was occurred while calling to a native networking API
                Log.Error(
                    $"Unable to collect Mac address for device claims: {networkException.InnerException?.Message ?? networkException.Message}");
            }

            return new ComparableList();
        }

        /// <summary>
        /// Reads the config string already stored by ProcessManagedAppConfig and returns every
        /// entry whose key does not start with "ag_". For example, {"ag_url": "...", "site": "A"}
        /// gives one claim, site = "A". An empty stored config gives an empty dictionary, and only
        /// FormatException is caught.
        /// </summary>
        public static Dictionary<string, object> ManagedAppConfigDeviceClaims(this ISettingsManager settingsManager)
        {
            Dictionary<string, object> claims = new Dictionary<string, object>();
            var appConfig = settingsManager.ManagedAppConfig;
            if (!string.IsNullOrEmpty(appConfig))
            {
                try
                {
                    Dictionary<string,string> configs = Serializer.ToObject<Dictionary<string, string>>(appConfig);
                    foreach (string key in configs.Keys)
                    {
                        // An InvariantCulture comparison is case-sensitive, so a key such as
                        // "AG_url" is kept as a claim.
                        if (!key.StartsWith("ag_", StringComparison.InvariantCulture))
                        {
                            claims.Add(key, configs[key]);
                        }
                    }
                }
                catch (FormatException exception)
                {
                    Log.Error($"Error while loading managed app config: {exception}");
                }
            }

            return claims;
        }

        /// <summary>
        /// When enforced is true, the config is re-parsed even if provisionedConfig equals the
        /// stored value; otherwise an unchanged config returns early. Any exception, such as
        /// malformed JSON or a URL that Uri cannot parse, is logged and ends processing before the
        /// config is stored, so the previously stored value stays.
        /// </summary>
        public static void ProcessManagedAppConfig(this ISettingsManager settingsManager,  String provisionedConfig, Boolean enforced)
        {
            try
            {
                if (string.IsNullOrEmpty(provisionedConfig))
                {
                    Log.Info("No managed app config found.");
                    return;
                }
                       
                Log.Info($"Loading managed app config: {provisionedConfig}");
                if (!enforced && provisionedConfig == settingsManager.ManagedAppConfig)
                {
                    return;
                }
                Dictionary<string,string> appConfig = Serializer.ToObject<Dictionary<string, string>>(provisionedConfig);
                // TryGetValue leaves controllerUrl null when "ag_url" is absent. That skips the
                // URL step, and the config is still stored.
                appConfig.TryGetValue(ManagedAppConfigControllerUrl, out string controllerUrl);
                if (!string.IsNullOrEmpty(controllerUrl))
                {
                    Log.Info($"Loading managed controller url: {controllerUrl}");
                    // The Uri constructor throws UriFormatException for a relative or unparseable
                    // string, and the outer catch handles it.
                    var controllerUrlNew = new Uri(controllerUrl);
                    // Those checks are redundant with the Parse, but never underestimate .NET's backward compatiblity...
                    if (controllerUrlNew.IsWellFormedOriginalString() && settingsManager.ControllerUrl != controllerUrlNew)
                    {
                        settingsManager.ControllerUrl = new Uri(controllerUrl);
                    }
                    else
                    {
                        Log.Error($"Invalid controller url in app config: {controllerUrl}");
                    }
                }

                // Only a config that has already parsed as a string dictionary reaches this point
                // and gets stored.
                if (settingsManager.ManagedAppConfig != provisionedConfig)
                {
                    settingsManager.ManagedAppConfig = provisionedConfig;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Invalid managed app config: {e}");
            }
        }
    }
}
