/*
 * Resolves a host name through the asynchronous DNS API, waits for a bounded time, and throws
 * IOException on timeout.
 */
using System.IO;
using System.Net;

namespace Shared.Utility.Url
{
    public static class DNSLookup
    {
        public static void Resolve(string host, int timeout, out IPHostEntry entry)
        {
            var task = Dns.GetHostEntryAsync(host);
            // The timeout is in seconds, so a value of 10 waits up to 10000 milliseconds.
            var delay = task.Wait(timeout * 1000);

            if (!delay)
            {
                throw new IOException("Timeout when looking up '" + host + "'.");
            }

            entry = task.Result;
        }
    }
}
