/*
 * Ignores set calls and returns a fresh default OsProxyConfig, with auto-config off and no proxies
 * enabled, on each get.
 */
namespace Shared.Proxy
{
    // Null-object pattern
    internal class NullProxyAutoConfig : IProxyAutoConfig
    {
        public void SetOsProxyConfig(OsProxyConfig config) {}
        public OsProxyConfig GetOsProxyConfig() { return new OsProxyConfig(); }
    }
}
