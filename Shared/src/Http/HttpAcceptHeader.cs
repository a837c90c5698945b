// ReSharper disable once CheckNamespace
namespace Shared.Http
{
    /// <summary>
    /// Holds an Accept header value.
    /// </summary>
    public class HttpAcceptHeader
    {
        public string Accept { get; set; }
    }
}
