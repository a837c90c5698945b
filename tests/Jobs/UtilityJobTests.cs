using System;
using System.IO;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// The client program's utility mode from its start: a remote desktop link starts the remote
    /// desktop client (its stand-in under stubs/systemroot) with the link's settings.
    /// </summary>
    public class UtilityJobTests
    {
        [Fact]
        public void RdpLinkStartsRemoteDesktopWithItsSettings()
        {
            Environment.SetEnvironmentVariable("systemroot", Path.Combine(Programs.Root, "stubs", "systemroot"));
            try
            {
                var (exitCode, output) = Programs.Run("Stratus.exe", "utility -r " +
                    Programs.Quote("rdp://full%20address=s:10.10.1.5:3389&desktopwidth=i:1024&use%20multimon=i:1"));

                Assert.True(exitCode == 0, output);
                Assert.Contains("mstsc /v:10.10.1.5:3389 /w:1024 /multimon", output);
            }
            finally
            {
                Environment.SetEnvironmentVariable("systemroot", null);
            }
        }
    }
}
