/*
 * IOException for failed TLS connects, sends, reads and lost connections.
 */
using System.IO;

namespace Shared.Openssl.Exceptions {
    public class OpenSslConnectException : IOException
    {
        public OpenSslConnectException(string message) : base(message)
        {
        }
    }
}
