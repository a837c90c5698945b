/*
 * Declares an event through which subscribers receive each opened PipeCommunication.
 */
namespace Windows.Shared.Pipe.Interfaces
{
    public delegate void PipeStreamOpenDelegate(PipeCommunication pipeStream);

    public interface IPipeStreamTransceiver
    {
        event PipeStreamOpenDelegate OnPipeStreamOpen;
    }
}
