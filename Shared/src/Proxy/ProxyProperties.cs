/*
 * Holds one proxy's server, port and enabled flag, with the port kept as a string; the constructor
 * defaults to empty strings and disabled.
 */
namespace Shared.Proxy
{
    public class ProxyProperties
    {
        public bool IsEnabled { get; set; }
        public string Server { get; set; }
        public string Port { get; set; }

        public ProxyProperties(string server = "", string port = "", bool enabled = false)
        {
            Server = server;
            Port = port;
            IsEnabled = enabled;
        }
    }
}
