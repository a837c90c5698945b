/*
 * Produces 4-byte masking keys from a single shared cryptographic random generator. The generator
 * is locked so that concurrent callers do not use it at the same time.
 */
using System.Security.Cryptography;

namespace Shared.Websocket
{
    public static class WebsocketHelper
    {
        private static readonly RandomNumberGenerator Rnd = RandomNumberGenerator.Create();

        public static byte[] CreateMaskingKey()
        {
            var bytes = new byte[4];
            lock (Rnd)
            {
                Rnd.GetBytes(bytes);
            }

            return bytes;
        }
    }
}
