/*
 * Connects over a named pipe to the updater service and sends it a JSON-RPC "update" request
 * carrying an installer path. Start must run before TryUpdate, which waits synchronously for the
 * boolean reply. Dispose releases the worker if one was created.
 */
using System;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;
using Windows.Shared.Pipe;

#nullable enable

namespace Stratus.WindowsClient.Updater
{
    public class UpdaterClient : IDisposable
    {
        private const int ConnectionTimeout = 3;
        private readonly PipeClientFactory _pipeClientFactory;
        private JsonRpcWorker? _jsonRpcWorker;

        public UpdaterClient()
        {
            _pipeClientFactory = new PipeClientFactory("evsatix.updater.service", ConnectionTimeout);
        }

        public void Dispose()
        {
            _jsonRpcWorker?.Dispose();
        }

        public void Start()
        {
            var stream = _pipeClientFactory.Create();
            _jsonRpcWorker = new JsonRpcWorker(new NullJsonRpcService(), stream, "updater.client.jsonrpc", true);
            _jsonRpcWorker.Start();
        }

        public bool TryUpdate(string path)
        {
            // Blocks on Result, so a failed request surfaces as an AggregateException for the
            // caller to catch.
            return _jsonRpcWorker!.RequestWithObjectTask<bool>("update", path).Result;
        }
    }
}
