using Shared.Http.Header;

namespace Shared.Communication.Rpc.Fetcher.Factory
{
    /// <summary>
    /// The method part of a fetcher location, "METHOD:/path".
    /// </summary>
    public static class HttpMethods
    {
        public static readonly string GET = MethodConverter.MethodToString(HttpMethod.Get);
        public static readonly string POST = MethodConverter.MethodToString(HttpMethod.Post);
    }
}
