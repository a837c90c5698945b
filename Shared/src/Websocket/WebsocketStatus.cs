/*
 * Connection state of a websocket. Open is zero and so is the default value.
 */
namespace Shared.Websocket
{
	public enum WebsocketStatus
	{
		Open,
		Connecting,
		Closed
	}
}
