/*
 * Two states of a request reader. WaitingForHeader is zero, so it is the default value.
 */
namespace Shared.Http.Server
{
	public enum HttpRequestReaderState
	{
		WaitingForHeader,
		WaitingForPayload
	}
}
