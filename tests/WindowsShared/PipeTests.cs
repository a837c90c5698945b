using System;
using System.Collections.Generic;
using System.IO.Pipes;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Service;
using Shared.Service.Interfaces;
using Windows.Shared.Pipe;
using Xunit;

namespace Tests.WindowsShared
{
    public class PipeTests
    {
        public class CountingService : IJsonRpcService
        {
            private readonly int _number;
            public CountingService(int number) { _number = number; }
            public void on_error(long code, string message) { }
            public int connection_number() => _number;
        }

        private class CountingServiceFactory : IJsonRpcServiceOnConnectionFactory
        {
            private int _count;
            public IJsonRpcService CreateService() => new CountingService(++_count);
        }

        [Fact]
        public void ServicePipeServesASecondConnectionWhileTheFirstIsOpen()
        {
            var pipeName = "stratus.tests." + Guid.NewGuid().ToString("N");
            var serverFactory = new PipeServerFactory(pipeName, new List<PipeAccessRule> { PipeServerFactory.AdminAccessRule }, pipeName, null);
            using (var listener = new ServiceListener(serverFactory, new CountingServiceFactory()))
            {
                listener.Start();
                var clients = new PipeClientFactory(pipeName, 5);
                using (var first = new JsonRpcWorker(new NullJsonRpcService(), clients.Create(), "first"))
                using (var second = new JsonRpcWorker(new NullJsonRpcService(), clients.Create(), "second"))
                {
                    first.Start();
                    second.Start();

                    Assert.Equal(1, first.RequestWithObject<int>("connection_number"));
                    Assert.Equal(2, second.RequestWithObject<int>("connection_number"));
                    Assert.Equal(1, first.RequestWithObject<int>("connection_number"));
                }
            }
        }
    }
}
