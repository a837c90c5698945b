/*
 * Wraps a host name that the request writer sends as the Host header.
 */
using System;

namespace Shared.Http
{
    public class HttpHostname
    {
        public HttpHostname(string hostname)
        {
            HostName = hostname;
        }

        public String HostName { get; private set; }

        public override string ToString()
        {
            return "[Hostname: " + HostName + "]";
        }
    }
}
