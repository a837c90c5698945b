using System.Security.Cryptography;

namespace Shared.Websocket.Security
{
    /// <summary>
    /// SHA-1, as the websocket handshake (RFC 6455) uses it for its accept key.
    /// </summary>
    public static class Sha1Digest
    {
        public static byte[] ComputeHash(byte[] data)
        {
            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(data);
            }
        }
    }
}
