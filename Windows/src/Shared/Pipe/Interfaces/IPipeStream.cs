/*
 * Declares pipe contracts: a stream that can write, read into a caller buffer and run a callback
 * while impersonating, plus a source announcing newly opened pipe communications.
 */
using System;

namespace Windows.Shared.Pipe.Interfaces
{
    public delegate void ImpersonateScope();

    public interface IPipeStream : IDisposable
    {
        void Impersonate(ImpersonateScope scope);
        void Write(byte[] data, int offset, int length);

        /// <summary>
        /// Read from.
        /// </summary>
        /// <returns> Read length </returns>
        int Read(byte[] buffer, int offset, int length);
    }

    public delegate void PipeStreamOpenDelegate(PipeCommunication pipeStream);

    public interface IPipeStreamTransceiver
    {
        event PipeStreamOpenDelegate OnPipeStreamOpen;
    }
}
