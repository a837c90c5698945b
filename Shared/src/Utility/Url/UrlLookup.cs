using System;
using System.Net;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Utility.Url
{
    public static class UrlLookup
    {
        /// <summary>
        /// Returns the URL with its host replaced by the first resolved address, or null on any
        /// failure. ips stays null on failure.
        /// </summary>
        public static Uri Lookup(Uri url, out IPAddress[] ips)
        {
            ips = null;
            try
            {
                var host = url.Host;
                Log.Info("Resolving hostname '" + host + "'");

                if (IPAddress.TryParse(host, out var hostIP))
                {
                    // host is already an IP-address, so just return that IP and not try to get a hostname for it
                    ips = new[] {hostIP};
                }
                else
                {
                    DNSLookup.Resolve(host, 10, out var entry);
                    // An empty AddressList throws here and is logged by the general catch.
                    host = entry.AddressList[0].ToString();

                    ips = entry.AddressList;
                    Log.Info($"Resolved IPs: {ips.ToArrayString()}");
                }

                var uri = new UriBuilder(url)
                          {
                              Host = host
                          };

                return uri.Uri;
            }
            // this makes it more clear in the logs what went wrong
            catch (AggregateException e)
            {
                Log.Warn("Lookup of '" + url?.Host + "' failed: " + e.InnerException?.Message);
            }
            catch (Exception e)
            {
                Log.Warn("Lookup of '" + url?.Host + "' failed: " + e.Message);
            }

            return null;
        }

        public static Uri Lookup(Uri url)
        {
            return Lookup(url, out _);
        }
    }
}
