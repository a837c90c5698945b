/*
 * Reassembles HTTP/1.1 responses from byte blocks that arrive in arbitrary pieces, returning null
 * until a whole response is present. FeedData appends to a growing buffer and dispatches on _state
 * to CheckHeader, CheckPayload or CheckChunkedSize, and these call one another directly so one
 * call can move through several states. Consumed bytes are removed with SkipBuffer, so the buffer
 * always begins at the next unread byte. Body bytes, whether from one Content-Length block or from
 * many chunks, collect in _memoryStream until PayloadIsDone decodes them as UTF-8, builds the
 * response from the parsed header and resets to WaitingForHeader.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Shared.Debug;
using Shared.Http.Header;

namespace Shared.Http
{
	public class HttpResponseReader
	{
		/// <summary>
		/// Holds received bytes not yet consumed; only the first _bufferPosition bytes are valid.
		/// </summary>
		private byte[] _buffer = new byte[100*1024];
		private int _bufferPosition;
		private HttpReaderState _state;

		/// <summary>
		/// Bytes still needed for the current Content-Length body or the current chunk; zero means
		/// the body is complete at once.
		/// </summary>
		private int _payloadLengthToWaitFor;

		/// <summary>
		/// The parsed status line and headers, kept until the body is complete so PayloadIsDone can
		/// combine them.
		/// </summary>
		private HttpResponse _lastResponse;

		private bool _payloadIsChunked;

		private MemoryStream _memoryStream;
		/// <summary>
		/// Chunks consumed so far; from the second size line on, the buffer starts with the CRLF
		/// that closed the previous chunk's data.
		/// </summary>
		private int _chunkCount;

		public HttpResponseReader()
		{
			_state = HttpReaderState.WaitingForHeader;
		}

		/// <summary>
		/// Drops any buffered bytes and waits for a new header, without touching _memoryStream or
		/// _chunkCount.
		/// </summary>
		public void CleanUp()
		{
			_bufferPosition = 0;
			_state = HttpReaderState.WaitingForHeader;
		}

		/// <summary>
		/// The bytes received after the last complete response.
		/// </summary>
		public byte[] UnreadData()
		{
			// Returns a copy, so the caller can keep it after later FeedData calls shift the
			// buffer.
			byte[] rest = new byte[_bufferPosition];
			Array.Copy(_buffer, rest, _bufferPosition);
			return rest;
		}

		public HttpResponse FeedData(byte[] data)
		{
			if (_bufferPosition + data.Length > _buffer.Length)
			{
				// Grows to twice the size or to exactly what is needed, whichever is larger: with
				// 100 KiB allocated, 90 KiB held and 30 KiB arriving, the new size is 200 KiB.
				Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _bufferPosition + data.Length));
			}
			Array.Copy(data, 0, _buffer, _bufferPosition, data.Length);
			_bufferPosition += data.Length;
			switch (_state)
			{
				case HttpReaderState.WaitingForHeader:
					return CheckHeader();
				case HttpReaderState.WaitingForPayload:
					return CheckPayload();
				case HttpReaderState.WaitingForChunkedSize:
					return CheckChunkedSize();
				default:
					return null;
			}
		}

		private HttpResponse CheckChunkedSize()
		{
			if (_bufferPosition < 2)
			{
				// We need more data in our temp buffer to find out the chunk size.
				return null;
			}
			byte[] shortBuffer = new byte[_bufferPosition];
			Array.Copy(_buffer,shortBuffer, _bufferPosition);
			string temp = Encoding.UTF8.GetString(shortBuffer, 0,shortBuffer.Length);
			// After a chunk the buffer holds "\r\n" before the next size, so the search for the
			// size's terminator starts past it. Example with _chunkCount 1 and "\r\n1a\r\n...":
			// IndexOf gives 4, the leading CRLF makes pos 2 and length 2, "1a" parses as 26, and
			// SkipBuffer removes 6 bytes.
			int startOffset = _chunkCount > 0 ? 2 : 0;
			int pos = 0;

			int endOfSizePos = temp.IndexOf("\r\n", startOffset, StringComparison.OrdinalIgnoreCase);
			if(endOfSizePos == -1)
			{
				// We don't have a termination yet. wait for more data...
				return null;
			}
			if (temp.StartsWith("\r\n", StringComparison.OrdinalIgnoreCase))
			{
				pos = "\r\n".Length;
				endOfSizePos -= "\r\n".Length;
			}

			// Substring takes a length here, which is why endOfSizePos was reduced by the leading
			// CRLF.
			var chunkSize = int.Parse(temp.Substring(pos,endOfSizePos).Trim(), System.Globalization.NumberStyles.HexNumber);
			if (chunkSize < 0)
			{
				throw new IOException("Invalid chunk size.");
			}

			// Removes the size line, its CRLF and any leading CRLF left by the previous chunk.
			SkipBuffer(endOfSizePos + 2 + startOffset);
			if (chunkSize == 0)
			{
				// Payload end. Required data present, return data.
				if (_chunkCount > 0 && _bufferPosition != 0)
				{
					// We should have "\r\n" at the end of our buffer. We need to strip it.
					SkipBuffer(startOffset);
				}
				return PayloadIsDone();
			}
			_state = HttpReaderState.WaitingForPayload;
			_payloadLengthToWaitFor = chunkSize;
			return CheckPayload();
		}

		private HttpResponse CheckPayload()
		{
			if (_bufferPosition < _payloadLengthToWaitFor)
			{
				// We are not done yet.
				Log.Trace(string.Format("We are not done yet. {0} waiting for {1}", _bufferPosition, _payloadLengthToWaitFor));
				return null;
			}
			// We are done. We can construct a HttpResponse object to return with success.
			byte[] temp = new byte[_payloadLengthToWaitFor];
			// Only this body's bytes are taken; anything after them stays buffered for the next
			// chunk size or the next response.
			Array.Copy(_buffer, temp, _payloadLengthToWaitFor);

			// Load the payload into the memory stream.
			_memoryStream.Write(temp,0,temp.Length);			
			_memoryStream.Flush();

			SkipBuffer(_payloadLengthToWaitFor);

			if(_payloadIsChunked)
			{
				_chunkCount++;
				_state = HttpReaderState.WaitingForChunkedSize;
				return CheckChunkedSize();
			}
			return PayloadIsDone();
		}

		private HttpResponse PayloadIsDone()
		{
			byte[] temp = new byte[_memoryStream.Length];
			_memoryStream.Seek(0, SeekOrigin.Begin);
			_memoryStream.Read(temp, 0, temp.Length);

			string payloadContent = Encoding.UTF8.GetString(temp, 0, temp.Length);

			// The header object carries no body, so a new response is built from its fields plus
			// the decoded text.
			HttpResponse returnMe = new HttpResponse(_lastResponse.Headers, _lastResponse.Code, _lastResponse.CodeText, payloadContent,_lastResponse.Version);
			_memoryStream = null;
			_payloadLengthToWaitFor = 0;
			_state = HttpReaderState.WaitingForHeader;
			return returnMe;
		}

		public class FirstLineInfo
		{
			public string Version { get; set; }
			public HttpResponseCode Code { get; set; }
			public string ResponseText { get; set; }
		}

		/// <summary>
		/// Splits at the first two spaces: "HTTP/1.1 404 Not Found" gives version "HTTP/1.1", code
		/// 404 and text "Not Found", while "HTTP/1.1 204" gives an empty text. A line with no space
		/// makes Substring throw.
		/// </summary>
		private static FirstLineInfo ParseFirstLine(string firstLine)
		{
			firstLine = firstLine.Trim();
			int firstWhiteSpace = firstLine.IndexOf(' ');
			string version = firstLine.Substring(0, firstWhiteSpace);
			firstLine = firstLine.Substring(firstWhiteSpace + 1).Trim();
			int secondWhiteSpace = firstLine.IndexOf(' ');
			string codeAsString = firstLine;
			string message = "";
			if (secondWhiteSpace != -1)
			{
				codeAsString = firstLine.Substring(0, secondWhiteSpace);
				message = firstLine.Substring(secondWhiteSpace).Trim();
			}
			int code;
			if (!int.TryParse(codeAsString, out code))
			{
				throw new IOException("Could not parse response code '" + codeAsString + "' from string '" + firstLine + "'");
			}
			return new FirstLineInfo
			       {
				       Version = version,
				       Code = new HttpResponseCode(code),
				       ResponseText = message
			       };
		}

		/// <summary>
		/// Blank lines are skipped, and each remaining line is split at its first colon, so a value
		/// such as "a:b" keeps its colon.
		/// </summary>
		private static HttpHeaderDictionary ParseDictionary(string headers)
		{
			string[] lines = headers.Split('\n');
			HttpHeaderDictionary returnMe = new HttpHeaderDictionary();
			foreach (string part in lines)
			{
				string partTrimmedString = part.Trim();
				if(partTrimmedString.Length == 0)
				{
					// Empty line.
					continue;
				}
				int colonPos = partTrimmedString.IndexOf(':');
				string name = partTrimmedString.Substring(0, colonPos).Trim();
				string value = partTrimmedString.Substring(colonPos + 1).Trim();
				returnMe.Add(name, value);
			}
			return returnMe;
		}

		/// <summary>
		/// The header text stops before the blank line; its first line is the status line and the
		/// rest are header fields.
		/// </summary>
		private HttpResponse VerifyHeader(string headerString)
		{
			string ss = headerString;
			int firstNewLine = ss.IndexOf('\n');
			string firstLine = ss.Substring(0, firstNewLine);
			firstLine = firstLine.Trim();
			HttpHeaderDictionary headers = ParseDictionary(ss.Substring(firstNewLine + 1));

			FirstLineInfo firstInfo = ParseFirstLine(firstLine);
			return new HttpResponse(headers,firstInfo.Code,firstInfo.ResponseText,null,firstInfo.Version);
		}

		/// <summary>
		/// Moves the remaining bytes to the front so index 0 is always the next unread byte.
		/// </summary>
		private void SkipBuffer(int octetLength)
		{
			_bufferPosition -= octetLength;
			Array.Copy(_buffer, octetLength, _buffer, 0, _bufferPosition);
		}

		private HttpResponse CheckHeader()
		{
			byte[] temp = new byte[_bufferPosition];
			Array.Copy(_buffer, temp,_bufferPosition);

			// \r\n\r\n is located on the raw bytes, so multi-byte characters keep the count
			int seperator = Server.HttpRequestReader.IndexOfHeaderEnd(temp);
			// The header is complete only when the blank line is found; otherwise nothing is
			// consumed and null asks for more data.
			if (seperator != -1)
			{
				// Add memory stream for storing the request.
				_memoryStream = new MemoryStream();

				byte[] header = new byte[seperator];
				Array.Copy(temp,header,seperator);
				string headerString = Encoding.UTF8.GetString(header,0,header.Length);
				// + 4 for "\r\n\r\n" 
				SkipBuffer(seperator + 4);

				_lastResponse = VerifyHeader(headerString);
				// A response with another version yields null while the state stays
				// WaitingForHeader.
				if (_lastResponse.Version != "HTTP/1.1")
				{
					// Can not support anything else than HTTP/1.1 at the moment.
					return null;
				}

				// Found header seperator, find out transfer method type....
				_payloadIsChunked = false;
				// A 204 response has no body, so its headers are not consulted for a length.
				if (_lastResponse.Code.Code == 204)
				{
					// No content supplied. No content type check.
					_payloadLengthToWaitFor = 0;
				}
				else
				{
					// Transfer-Encoding is checked before Content-Length, so when both are present
					// Content-Length is ignored.
					if (_lastResponse.Headers.Exists("Transfer-Encoding"))
					{
						string contentType = _lastResponse.Headers.GetString("Transfer-Encoding").Trim();
						_payloadIsChunked = contentType.ToLower() == "chunked";
						_chunkCount = 0;
					}
					else if (_lastResponse.Headers.Exists("Content-Length"))
					{
						if (!_lastResponse.Headers.GetInt("Content-Length", out _payloadLengthToWaitFor) || _payloadLengthToWaitFor < 0)
						{
							throw new IOException("Invalid content length.");
						}
					}
					else
					{
						// Assume 0.
						_payloadLengthToWaitFor = 0;
					}
				}

				if (_payloadIsChunked)
				{
					_state = HttpReaderState.WaitingForChunkedSize;
					return CheckChunkedSize();
				}
				_state = HttpReaderState.WaitingForPayload;
				return CheckPayload();
			}
			return null;
		}
	}
}
