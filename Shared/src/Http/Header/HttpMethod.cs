/*
 * The four HTTP verbs modeled. Get is zero and so the default.
 */
namespace Shared.Http.Header
{
	public enum HttpMethod
	{
		Get,
		Post,
		Put,
		Delete
	}
}
