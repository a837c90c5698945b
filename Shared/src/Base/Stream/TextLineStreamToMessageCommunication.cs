/*
 * Turns a byte stream into line-based text messages: SendMessage appends CRLF and sends UTF-8
 * bytes, and ReadMessage collects decoded chunks in a string buffer until a newline appears.
 * Disposing it disposes the wrapped ICommunication.
 */
using System;
using System.Text;
using Shared.Base.Stream.Interfaces;

namespace Shared.Base.Stream
{
    public class TextLineStreamToMessageCommunication : ITextMessageCommunication
    {
        private readonly ICommunication _communication;

        private string _textBuffer = string.Empty;

        public TextLineStreamToMessageCommunication(ICommunication communication)
        {
            _communication = communication;
        }

        public void SendMessage(string message)
        {
            var data = Encoding.UTF8.GetBytes(message + "\r\n");

            _communication.Send(data);
        }

        public string ReadMessage()
        {
            while (true)
            {
                // Splits at '\n' only, so a CRLF line keeps its '\r'; for example, the buffer
                // "ok\r\nne" returns "ok\r" and keeps "ne".
                var newLine = _textBuffer.IndexOf('\n');
                if (newLine != -1)
                {
                    var message = _textBuffer.Substring(0, newLine);
                    _textBuffer = _textBuffer.Substring(newLine + 1);

                    return message;
                }

                // Reads only when no complete line is buffered; text after a newline stays in the
                // buffer for the next call.
                var data = _communication.Read();
                var line = Encoding.UTF8.GetString(data, 0, data.Length);
                _textBuffer += line;
            }
        }

        public void Dispose()
        {
            _communication.Dispose();
        }
    }
}
