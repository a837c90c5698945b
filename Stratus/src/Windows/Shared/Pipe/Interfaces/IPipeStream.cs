using System;

namespace Windows.Shared.Pipe.Interfaces
{
    public interface IPipeStreamTransceiver
    {
        event PipeStreamOpenDelegate OnPipeStreamOpen;
    }

    /// <summary>
    /// Raised with the pipe once it has opened.
    /// </summary>
    public delegate void PipeStreamOpenDelegate(PipeCommunication pipeStream);

    public delegate void ImpersonateScope();

    public interface IPipeStream : IDisposable
    {
        /// <summary>
        /// Runs the scope callback while impersonating the pipe client.
        /// </summary>
        void Impersonate(ImpersonateScope scope);

        void Write(byte[] data, int offset, int length);
        int Read(byte[] buffer, int offset, int length);
    }
}
