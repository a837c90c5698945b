namespace Shared.Communication.JsonRpc.Types
{
	/// <summary>
	/// The wire "error" object. A handler that returns one makes the worker answer with an error
	/// instead of a result.
	/// </summary>
	public class JsonRpcRequestError
	{
		public int code;
		public string message;
	}
}
