using System.IO.Pipes;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Service.Interfaces;

namespace Windows.Shared.Pipe
{
    /// <summary>
    /// Connects to a named pipe on this machine; each message is one line.
    /// </summary>
    public class PipeClientFactory : ITextCommunicationFactory
    {
        private readonly string _pipeName;
        private readonly int _connectTimeout;

        /// <param name="connectTimeout">Seconds to wait for the server.</param>
        public PipeClientFactory(string pipeName, int connectTimeout)
        {
            _pipeName = pipeName;
            _connectTimeout = connectTimeout;
        }

        public ITextMessageCommunication Create()
        {
            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut);
            pipe.Connect(_connectTimeout * 1000);
            return new TextLineStreamToMessageCommunication(new PipeCommunication(pipe, _pipeName));
        }
    }
}
