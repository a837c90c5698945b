/*
 * IOException raised when Connect gets no host name from its lookup.
 */
using System.IO;

namespace Shared.Openssl.Exceptions {
    public class DnsNotResolvedException : IOException
    {
        public DnsNotResolvedException(string message) : base(message)
        {
        }
    }
}
