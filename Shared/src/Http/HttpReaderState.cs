namespace Shared.Http
{
	public enum HttpReaderState
	{
		WaitingForHeader,
		WaitingForPayload,
		/// <summary>
		/// Used only if the header contains "Transfer-Encoding: chunked", for example
		/// </summary>
		WaitingForChunkedSize,
	}
}
