/*
 * Disposable fetcher that sends a parameter object with headers to a location and returns a
 * TReturnType. TReturnType needs a parameterless constructor, and extraTimeout defaults to 0.
 */
using System;
using Newtonsoft.Json;

namespace Shared.Communication.Rpc.Fetcher.Factory
{
	public interface IRestFetcher : IDisposable
	{
		TReturnType Fetch<TReturnType, TParameterType>(string location, TParameterType inData, object[] headers, int extraTimeout = 0) where TReturnType : new();
	}
}
