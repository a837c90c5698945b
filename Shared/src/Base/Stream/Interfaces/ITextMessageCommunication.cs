/*
 * Message-level contract that exchanges whole strings instead of bytes, as
 * TextLineStreamToMessageCommunication does.
 */
using System;

namespace Shared.Base.Stream.Interfaces
{
    public interface ITextMessageCommunication : IDisposable
    {
        void SendMessage(string message);
        string ReadMessage();
    }
}
