// Stand-in for the System.DirectoryServices.AccountManagement members the client calls (Mono does
// not ship that assembly). A domain context "connects" when the domain's LDAP port (389, or the
// port in the environment variable STRATUS_LDAP_PORT) answers on the address the domain name
// resolves to; the connected server is then that domain name.
using System;
using System.Net.Sockets;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
            if (contextType != ContextType.Domain)
            {
                ConnectedServer = Environment.MachineName;
                return;
            }
            var port = int.TryParse(Environment.GetEnvironmentVariable("STRATUS_LDAP_PORT"), out var configured) ? configured : 389;
            try
            {
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(name, port).Wait(5000))
                    {
                        throw new TimeoutException($"No answer from {name}:{port}.");
                    }
                }
                ConnectedServer = name;
            }
            catch (Exception e)
            {
                throw new PrincipalServerDownException($"The server of domain '{name}' could not be contacted.", e);
            }
        }

        public string ConnectedServer { get; }

        public void Dispose()
        {
        }
    }
}
