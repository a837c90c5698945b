/*
 * Server-side REST contract. PathToType maps an HttpUri path to a contract Type, and Execute runs
 * a named method with a contract object and the request headers.
 */
using Shared.Http.Header;
using System;

namespace Shared.Communication.Rest.Server.Factory.Interfaces
{
	public interface IRestServerService
	{
		Type PathToType(HttpUri path);

		object Execute(string methodName, object contract, HttpHeaderDictionary headers);
	}
}
