using System.Collections.Generic;
using Shared.Service.Interfaces;
using Windows.Shared.Service;
using Xunit;

namespace Tests.WindowsShared
{
    public class ServiceTests
    {
        private class RecordingService : ISystemService
        {
            public readonly List<string> Calls = new List<string>();
            public void StartService(bool blocking = false) => Calls.Add("start " + blocking);
            public void Stopping() => Calls.Add("stop");
            public void Dispose() => Calls.Add("dispose");
        }

        private class HostedService : WindowsService
        {
            public HostedService(ISystemService service) : base(service) { }
            public void HostStarts() => OnStart(new string[0]);
            public void HostStops() => OnStop();
        }

        [Fact]
        public void ServiceHostStartsWithoutBlockingAndStops()
        {
            var service = new RecordingService();
            var host = new HostedService(service);

            host.HostStarts();
            host.HostStops();

            Assert.Equal(new[] { "start False", "stop" }, service.Calls);
            Assert.True(host.CanHandleSessionChangeEvent);
        }
    }
}
