/*
 * Holds the operating system's proxy settings: an auto-config URL with its enabled flag, and one
 * ProxyProperties each for HTTP, HTTPS, FTP and SOCKS. The constructor fills every field with
 * empty, disabled defaults, so a new instance reports no proxies and no script.
 * GetProxyAutoConfigScript downloads the auto-config script with WebClient only when auto-config
 * is enabled and a URL is set.
 */
namespace Shared.Proxy
{
    public class OsProxyConfig
    {
        private string _proxyAutoConfigUrl;
        private bool _proxyAutoConfigEnabled;

        private ProxyProperties _httpProxy;
        private ProxyProperties _httpsProxy;
        private ProxyProperties _ftpProxy;
        private ProxyProperties _socksProxy;

        public string AutoConfigUrl { get => _proxyAutoConfigUrl; set => _proxyAutoConfigUrl = value; }
        public bool IsAutoConfigUrlEnabled { get => _proxyAutoConfigEnabled; set => _proxyAutoConfigEnabled = value; }
        public ProxyProperties HttpProxy { get => _httpProxy; set => _httpProxy = value; }
        public ProxyProperties HttpsProxy { get => _httpsProxy; set => _httpsProxy = value; }
        public ProxyProperties FtpProxy { get => _ftpProxy; set => _ftpProxy = value; }
        public ProxyProperties SocksProxy { get => _socksProxy; set => _socksProxy = value; }

        public int TotalProxies
        {
            // Counts the enabled entries among the four, so the result runs from 0 to 4; for
            // example, HTTP and SOCKS enabled gives 2. All four properties must be non-null,
            // because IsEnabled is read on each one.
            get => 
                (_httpProxy.IsEnabled ? 1 : 0) +
                (_httpsProxy.IsEnabled ? 1 : 0) +
                (_ftpProxy.IsEnabled ? 1 : 0) +
                (_socksProxy.IsEnabled ? 1 : 0);
        }

        public OsProxyConfig()
        {
            _proxyAutoConfigUrl = "";
            _proxyAutoConfigEnabled = false;

            _httpProxy = new ProxyProperties();
            _httpsProxy = new ProxyProperties();
            _ftpProxy = new ProxyProperties();
            _socksProxy = new ProxyProperties();
        }

        /// <summary>
        /// The text of the auto-config script in use, or "" when there is none or it cannot be
        /// read.
        /// </summary>
        public string GetProxyAutoConfigScript()
        {
            // Both the flag and a non-empty URL are required before any network request is made.
            if (!_proxyAutoConfigEnabled || string.IsNullOrEmpty(_proxyAutoConfigUrl))
            {
                return "";
            }
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    return client.DownloadString(_proxyAutoConfigUrl);
                }
            }
            catch (System.Exception e) when (e is System.Net.WebException || e is System.ArgumentException || e is System.NotSupportedException)
            {
                // Only WebException, ArgumentException and NotSupportedException become a warning
                // and ""; any other exception propagates to the caller.
                Debug.Log.Warn($"The proxy auto-config script at '{_proxyAutoConfigUrl}' could not be read: {e.Message}");
                return "";
            }
        }
    }
}
