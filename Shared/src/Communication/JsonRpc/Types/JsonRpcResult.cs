namespace Shared.Communication.JsonRpc.Types
{
	/// <summary>
	/// The value a handler answers with; it goes out as the reply's "result".
	/// </summary>
	public class JsonRpcResult
	{
		public object result;
	}
}
