/*
 * Reads and writes the current user's proxy settings under the Internet Settings registry key: the
 * PAC URL, an HTTP proxy server and a flag byte in the binary DefaultConnectionSettings value.
 * After writing, it calls WinINet's InternetSetOption so the change is picked up.
 * SaveCurrentInternetConfiguration stores a snapshot in AppDomain data and subscribes
 * UnhandledException. That handler writes the snapshot back when the process hits an unhandled
 * exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Shared.Debug;
using Shared.Proxy;

namespace Stratus.WindowsClient.Proxy
{
    public class WindowsProxyAutoConfig : IProxyAutoConfig
    {
        /// <summary>
        /// WinINet option codes sent with a null handle and no buffer, as notifications rather than
        /// settings.
        /// </summary>
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        public const int INTERNET_OPTION_REFRESH = 37;

        static bool _settingsReturn, _refreshReturn;

        /// <summary>
        /// Key of the AppDomain data slot that holds the saved snapshot.
        /// </summary>
        public const string _currentInternetConfiguration = "7D75AFAB-832C-4A55-AAE6-0EF634A6586F";

        [DllImport("wininet.dll")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public void SetOsProxyConfig(OsProxyConfig config)
        {
            try
            {
                var proxyServer = config.HttpProxy.Server + ":" + config.HttpProxy.Port;

                // Set the AutoConfigUrl
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "AutoConfigURL", config.AutoConfigUrl);

                // refresh the PAC option in the DefaultConnectionSettings in the Connection standard.
                var connArray = (byte[])Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings\Connections", "DefaultConnectionSettings", null);

                // The length check guarantees index 8 exists. Enabling ORs in 5; disabling sets
                // bit 1 and clears bit 4, so a byte of 0x0D stays 0x0D on enable and becomes 0x09
                // on disable.
                if (connArray != null && connArray.Length > 8)
                {
                    if (config.IsAutoConfigUrlEnabled)
                        connArray[8] = (byte)(connArray[8] | 5);
                    else
                        connArray[8] = (byte)((connArray[8] | 1) & ~4);

                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings\Connections", "DefaultConnectionSettings", connArray);
                }

                // use proxy 
                if (config.HttpProxy.IsEnabled)
                {
                    // Written only when the proxy is enabled; a disabled proxy leaves the existing
                    // ProxyEnable and ProxyServer values untouched.
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyEnable", 1, RegistryValueKind.DWord);
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer", proxyServer);
                }

                // set behavior timout and cache
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "BadProxyExpiresTime", 5, RegistryValueKind.DWord);
                // This value and BadProxyExpiresTime above are written on every call, whatever the
                // config holds.
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "EnableAutoProxyResultCache", 0, RegistryValueKind.DWord);

                // The notifications follow all registry writes, so WinINet reloads the final
                // values.
                _settingsReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                _refreshReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            }
            catch (Exception e)
            {
                // A failure stops at the failing step; writes already made stay in the registry.
                Log.Error("The proxy settings couldn't be updated. " + e.Message);
            }
        }

        public OsProxyConfig GetOsProxyConfig()
        {
            try
            {
                var autoConfigUrl = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "AutoConfigURL", "");
                var connArray = (byte[])Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings\Connections", "DefaultConnectionSettings", null);
                var proxyEnabled = false;

                var proxyEnabledSetting = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyEnable", null);
                if (proxyEnabledSetting != null)
                {
                    // Convert.ToBoolean maps a nonzero DWORD to true and 0 to false.
                    proxyEnabled = Convert.ToBoolean(proxyEnabledSetting);
                }

                var proxyServer = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer", "");

                var currentProxyConfig = new OsProxyConfig
                {
                    AutoConfigUrl = autoConfigUrl
                };

                if (proxyServer != string.Empty)
                {
                    // "host:8080" yields Server "host" and Port "8080"; a value with no colon
                    // leaves HttpProxy at its defaults, including IsEnabled.
                    var proxy = proxyServer.Split(':').ToList();
                    if (proxy.Count > 1)
                    {
                        currentProxyConfig.HttpProxy.IsEnabled = proxyEnabled;
                        currentProxyConfig.HttpProxy.Server = proxy[0];
                        currentProxyConfig.HttpProxy.Port = proxy[1];
                    }
                }

                if (connArray != null && connArray.Length > 8)
                {
                    // Only a flag byte of exactly 5 or 13 reads as enabled; any other byte, or an
                    // array of 8 bytes or fewer, leaves the default.
                    currentProxyConfig.IsAutoConfigUrlEnabled = (connArray[8] == 5) || (connArray[8] == 13);
                }

                return currentProxyConfig;
            }
            catch (Exception e)
            {
                Log.Error("Error when trying to get current proxy configuration on user machine. " + e.Message);
            }

            // Reached only after an exception; callers get a fresh default config instead of a
            // partial one.
            return new OsProxyConfig();
        }

        public static void SaveCurrentInternetConfiguration()
        {
            var proxy = new WindowsProxyAutoConfig();
            var config = proxy.GetOsProxyConfig();

            var domain = AppDomain.CurrentDomain;
            // Subscribes on every call, so calling this twice runs the restore twice; the stored
            // snapshot is replaced each time.
            domain.SetData(_currentInternetConfiguration, config);
            domain.UnhandledException += UnhandledException;
        }

        public static void UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            var currentConfig = (OsProxyConfig)AppDomain.CurrentDomain.GetData(_currentInternetConfiguration);
            var proxy = new WindowsProxyAutoConfig();
            // With no snapshot stored, a default OsProxyConfig is written instead.
            proxy.SetOsProxyConfig(currentConfig ?? new OsProxyConfig());
        }
    }
}
