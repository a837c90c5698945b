/*
 * Serializes an HttpResponse to text and sends it as UTF-8 bytes on a communication stream; a null
 * response sends nothing.
 */
using System.Text;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Http.Header;

namespace Shared.Http.Server
{
	public static class HttpResponseWriter
	{
		public static void WriteResponse(ICommunication stream, HttpResponse response)
		{
			if (response == null)
			{
				return;
			}
			string serialized = $"{"HTTP/1.1"} {response.Code.Code} {response.CodeText}\n";

			HttpHeaderDictionary dictionary = new HttpHeaderDictionary(response.Headers);
			// Content-Length counts UTF-8 bytes, not characters: a body "é" is one character but
			// two bytes, so it gets Content-Length 2. Working on a copy keeps this header out of
			// response.Headers.
			int contentLength = Encoding.UTF8.GetByteCount(response.Body);
			dictionary.Add("Content-Length",contentLength);

			serialized += HttpHeaderDictionarySerializer.Serialize(dictionary);
			serialized += "\r\n\r\n";
			serialized += response.Body;
			
			Log.Debug("-> " + serialized);
			stream.Send(Encoding.UTF8.GetBytes(serialized));
		}
	}
}
