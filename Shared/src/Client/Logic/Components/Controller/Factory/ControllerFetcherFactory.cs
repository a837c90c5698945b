/*
 * Builds the fetcher used to talk to the controller. It creates an Accept header for the requested
 * API version, gets a connected fetcher from MultiFetcherEndpoint, and wraps it in
 * ControllerFetcher only when the version equals SupportedApi.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Communication.Rpc.Fetcher;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Controller.Factory
{
    public class ControllerFetcherFactory
    {
        /// <summary>
        /// SupportedApi is the only API version accepted. Any other value ends in
        /// ApiVersionIncompatibleException.
        /// </summary>
        public const int SupportedApi = 4;

        public IControllerFetcher CreateControllerFetcher(int apiVersion, ControllerUrl controllerUrl, string caCertificate, int connectionTimeout)
        {
            var acceptHeader = HeaderFactory.CreateAcceptHeaderWithApiVersion(apiVersion);

            var fetcherFactory = new MultiFetcherEndpoint(connectionTimeout);

            var fetcher = fetcherFactory.GetFetcher(controllerUrl, caCertificate, acceptHeader);
            // Connect runs before the version check, so a connection is attempted even for a
            // version that is then rejected.
            fetcher.Connect();
            
            if (apiVersion == SupportedApi)
            {
                Log.Info("Using Controller API V4");
                return new ControllerFetcher(fetcher);
            }
            Log.Warn($"No compatible controller API for '{apiVersion}'");
            // The exception has no inner exception, and its message is the user-facing
            // DisplayMessages text.
            throw new ApiVersionIncompatibleException(DisplayMessages.ApiIncompatibleError, null);
        }
    }
}
