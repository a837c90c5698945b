/*
 * Turns raw bytes received by a server into HttpRequest objects, capping header and body together
 * at MaxRequestSize. FeedData buffers each block and, depending on _state, calls CheckHeader or
 * CheckPayload, which return null until the header and a Content-Length body are both complete.
 * CheckHeader parses the request line and header fields, then moves straight on to CheckPayload,
 * which decodes the body as UTF-8 and resets to WaitingForHeader. IndexOfHeaderEnd is also used by
 * the response reader to find the blank line.
 */
using System;
using System.IO;
using System.Text;
using Shared.Debug;
using Shared.Http.Header;

namespace Shared.Http.Server
{
	public class HttpRequestReader
	{
		// A request, header and body together, may not take more than this.
		private const int MaxRequestSize = 10 * 1024 * 1024;

		private byte[] _buffer = new byte[100 * 1024];
		private long _bufferPosition;
		private HttpRequestReaderState _state;

		private int _payloadLengthToWaitFor;

		private HttpRequest _lastRequest;

		public HttpRequestReader()
		{
			_state = HttpRequestReaderState.WaitingForHeader;
		}

		public HttpRequest FeedData(byte[] data)
		{
			// The limit applies to buffered plus incoming bytes, so an oversized request fails
			// before the buffer grows; this also keeps the int cast in the resize within range.
			if (data.Length + _bufferPosition > MaxRequestSize)
			{
				throw new IOException("Request too large.");
			}
			if (data.Length + _bufferPosition > _buffer.Length)
			{
				// Buffer needs to be resized. Buffer end is about to overflow
				Array.Resize(ref _buffer, (int)Math.Max((long)_buffer.Length * 2, data.Length + _bufferPosition));
			}
			Array.Copy(data, 0, _buffer, _bufferPosition, data.Length);
			_bufferPosition += data.Length;
			switch (_state)
			{
				case HttpRequestReaderState.WaitingForHeader:
					return CheckHeader();
				case HttpRequestReaderState.WaitingForPayload:
					return CheckPayload();
				default:
					return null;
			}
		}

		private HttpRequest CheckPayload()
		{
			// Bytes after the body stay buffered but are examined only when the next FeedData call
			// arrives.
			if (_bufferPosition < _payloadLengthToWaitFor)
			{
				// We are not done yet.
				Log.Debug(string.Format("We are not done yet. {0} waiting for {1}",_bufferPosition, _payloadLengthToWaitFor));
				return null;
			}
			// We are done. We can construct a http response object and return with the http request object
			byte[] temp = new byte[_payloadLengthToWaitFor];
			Array.Copy(_buffer, temp, _payloadLengthToWaitFor);
			string payloadContent = Encoding.UTF8.GetString(temp,0,temp.Length);
			HttpRequest returnMe = new HttpRequest(_lastRequest.Method, _lastRequest.Headers, _lastRequest.Path, payloadContent);
			Log.Debug(returnMe.ToString());
			SkipBuffer(_payloadLengthToWaitFor);
			_state = HttpRequestReaderState.WaitingForHeader;
			return returnMe;
		}

		/// <summary>
		/// Case-insensitive; only GET, PUT, DELETE and POST are known, and any other method throws
		/// ArgumentException.
		/// </summary>
		public static HttpMethod MethodFromString(string method)
		{
			method = method.ToUpper();
			switch (method)
			{
				case "GET":
					return HttpMethod.Get;
				case "PUT":
					return HttpMethod.Put;
				case "DELETE":
					return HttpMethod.Delete;
				case "POST":
					return HttpMethod.Post;
				default:
					throw new ArgumentException("Unknown method: " + method);
			}
		}

		public class FirstLineInfo
		{
			public string Version { get; set; }
			public string Path { get; set; }
			public HttpMethod Method { get; set; }
		}

		/// <summary>
		/// Splits on single spaces: "GET /a HTTP/1.1" gives method GET, path "/a" and version
		/// "HTTP/1.1". Fewer than three parts make the array access throw, and only the exact text
		/// "HTTP/1.1" is accepted.
		/// </summary>
		private static FirstLineInfo ParseFirstLine(string firstLine)
		{
			firstLine = firstLine.Trim();
			string[] parts = firstLine.Split(' ');

			string version = parts[2];
			if (version != "HTTP/1.1")
			{
				throw new ArgumentException("Invalid HTTP version: " + version);
			}

			string path = parts[1];
			HttpMethod method = MethodFromString(parts[0]);
			return new FirstLineInfo
			       {
				       Version = version,
				       Path = path,
				       Method = method
			       };
		}

		/// <summary>
		/// Every line must contain a colon; the trailing "\r" of each line is removed when the
		/// value is trimmed.
		/// </summary>
		private static HttpHeaderDictionary ParseDictionary(string headers)
		{
			string[] lines = headers.Split('\n');
			HttpHeaderDictionary returnMe = new HttpHeaderDictionary();
			foreach (string part in lines)
			{
				int colonPos = part.IndexOf(':');
				string name = part.Substring(0, colonPos).Trim();
				string value = part.Substring(colonPos + 1).Trim();
				returnMe.Add(name, value);
			}
			return returnMe;
		}

		private HttpRequest VerifyHeader(string headerString)
		{
			// Trimming the whole header removes any trailing line break, so ParseDictionary gets
			// no empty line.
			string ss = headerString.Trim();
			int firstNewLine = ss.IndexOf('\n');
			string firstLine = ss.Substring(0, firstNewLine);
			firstLine = firstLine.Trim();
			HttpHeaderDictionary headers = ParseDictionary(ss.Substring(firstNewLine+1));

			FirstLineInfo firstInfo = ParseFirstLine(firstLine);
			HttpUri uri = new HttpUri(firstInfo.Path);
			return new HttpRequest(firstInfo.Method, headers, uri, null);
		}

		/// <summary>
		/// Searches the raw bytes for the first CRLF CRLF and returns the offset of its first byte,
		/// or -1. Each call scans from the start of the array.
		/// </summary>
		internal static int IndexOfHeaderEnd(byte[] data)
		{
			for (int i = 0; i + 3 < data.Length; i++)
			{
				if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
				{
					return i;
				}
			}
			return -1;
		}

		private void SkipBuffer(int octetLength)
		{
			_bufferPosition -= octetLength;
			Array.Copy(_buffer, octetLength ,_buffer,0, _bufferPosition);
		}

		private HttpRequest CheckHeader()
		{
			byte[] temp = new byte[_bufferPosition];
			Array.Copy(_buffer,temp,_bufferPosition);

			// \r\n\r\n is located on the raw bytes, so multi-byte characters keep the count
			int seperator = IndexOfHeaderEnd(temp);
			if (seperator != -1)
			{
				byte[] header = new byte[seperator];
				Array.Copy(temp,header,seperator);
				string headerString = Encoding.UTF8.GetString(header,0,header.Length);
				// +4 for "\r\n\r\n" 
				SkipBuffer(seperator+4);

				_lastRequest = VerifyHeader(headerString);
				if (_lastRequest.Headers.Exists("Content-Length"))
				{
					// The length must parse and lie between 0 and MaxRequestSize; a zero length
					// lets CheckPayload return the request at once.
					if (!_lastRequest.Headers.GetInt("Content-Length", out _payloadLengthToWaitFor) || _payloadLengthToWaitFor < 0 || _payloadLengthToWaitFor > MaxRequestSize)
					{
						throw new IOException("Invalid content length.");
					}
				}
				else
				{
					_payloadLengthToWaitFor = 0;
				}
				_state = HttpRequestReaderState.WaitingForPayload;
				Log.Info("Parsed HTTP header. Waiting for payload.");

				return CheckPayload();
			}

			return null;
		}
	}
}
