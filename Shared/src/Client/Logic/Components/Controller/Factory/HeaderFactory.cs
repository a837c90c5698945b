/*
 * Produces the versioned Accept header sent to the controller, either as a string or wrapped in
 * HttpAcceptHeader.
 */
using Shared.Http;

namespace Shared.Client.Logic.Components.Controller.Factory
{
    public static class HeaderFactory
    {

        /// <summary>
        /// Wraps the versioned vendor media type, e.g. version 4 gives
        /// "application/vnd.torlavio.client-v4+json".
        /// </summary>
        public static HttpAcceptHeader CreateAcceptHeaderWithApiVersion(int version)
        {
            var accept = CreateAcceptHeaderStringWithApiVersion(version);
            return new HttpAcceptHeader
            {
                Accept = accept
            };
        }

        /// <summary>
        /// The version is written as a plain decimal with no padding, and nothing checks its range.
        /// </summary>
        public static string CreateAcceptHeaderStringWithApiVersion(int version)=>
            $"application/vnd.torlavio.client-v{version}+json";
    }
}
