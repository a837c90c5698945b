/*
 * Serves one client connection. It reads data in chunks and feeds them to a request reader until a
 * full request is assembled, then runs the executor and writes the response back. It loops until
 * it is disposed or the stream fails. Dispose only clears the running flag, so the loop stops
 * after its current read returns, and the stream is disposed when Process exits.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Http.Header;
using Shared.Http.Server.Interfaces;

namespace Shared.Http.Server
{
	public class HttpServerConnection :IDisposable
	{
		private readonly HttpRequestReader _reader;
		private readonly IHttpExecutor _executor;
		private readonly ICommunication _stream;
		private bool _running = true;

		public HttpServerConnection(ICommunication communication, IHttpExecutor executor)
		{
			_reader = new HttpRequestReader();
			_executor = executor;
			_stream = communication;
		}

		public void Dispose()
		{
			_running = false;
		}

		public void Process()
		{
			try
			{
				while (_running)
				{
					byte[] data = _stream.Read(15);
					HttpRequest request = _reader.FeedData(data);
					if (request != null)
					{
						HttpResponse response;
						try
						{
							response = _executor.Execute(request);
						}
						catch (Exception ex)
						{
							string errorString = ex.ToString();
							HttpHeaderDictionary headerDictionary = new HttpHeaderDictionary();
							headerDictionary.Add("Content-Type","text");
							response = new HttpResponse(headerDictionary, new HttpResponseCode(500), "Error",
							                            errorString, "");
						}
						
						HttpResponseWriter.WriteResponse(_stream,response);
					}
				}
			}
			catch (Exception connectionE)
			{
				// Shoul not happen...
				Log.Debug("HTTP Server connection has died. " + connectionE.Message);
			}

			_stream.Dispose();
		}
	}
}
