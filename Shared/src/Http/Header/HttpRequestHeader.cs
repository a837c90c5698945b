/*
 * Builds an HTTP/1.1 request head: the request line, then the serialized headers, then CRLF CRLF,
 * which ends the last header line and the header block.
 */
namespace Shared.Http.Header
{
	public static class HttpRequestHeader
	{
		public static string Write(HttpMethod method, HttpUri uri, HttpHeaderDictionary headers)
		{
			string requestMessage = string.Empty;
			requestMessage += $"{MethodConverter.MethodToString(method)} {uri.Uri} HTTP/1.1\r\n";

			requestMessage += HttpHeaderDictionarySerializer.Serialize(headers);
			requestMessage += "\r\n\r\n";

			return requestMessage;
		}
	}
}
