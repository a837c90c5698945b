using Shared.Client.Logic.Components.Ui;
using Shared.Client.Service;

namespace Windows.Shared.Pipe
{
    public class PipeServiceListenerFactory : IServiceListenerFactory
    {
        private readonly string _pipeName;
        private readonly bool _quitOnConnectionLost;
        private readonly ActionCenter _actionCenter;
        private readonly string _debugName;
        private readonly bool _useLimitedRpc;

        public PipeServiceListenerFactory(string pipeName, bool quitOnConnectionLost, ActionCenter actionCenter, string debugName, bool useLimitedRpc)
        {
            _pipeName = pipeName;
            _quitOnConnectionLost = quitOnConnectionLost;
            _actionCenter = actionCenter;
            _debugName = debugName;
            _useLimitedRpc = useLimitedRpc;
        }

        public IServiceListener CreateServiceListener()
        {
            return new PipeServiceListener(_actionCenter, _pipeName, _quitOnConnectionLost, _debugName, _useLimitedRpc, null);
        }
    }
}
