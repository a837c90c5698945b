using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    /// <summary>
    /// One source of client apps, polled by consumers for apps it has not yet handed out.
    /// </summary>
    public interface IClientAppSourceProvider
    {
        /// <summary>
        /// Unique identifying id for every client app source
        /// </summary>
        string Id { get; }
        
        /// <summary>
        /// This should build up on the client app source feature: source selection is deprecated since the source is sent along sites and no user choice is needed anymore
        /// Use of this feature later triggers a gateway reconnect with the the source the user selected (needs further development)
        /// &lt;returns&gt;true if user only is allowed to select one source for a client app&lt;/returns&gt;
        /// </summary>
        [System.Obsolete("Obsolete in this code path, was only needed for multiple sources")]
        bool SourceChanged { get; }

        /// <summary>
        /// Whether this source can currently deliver apps.
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// A client app source contains client apps. This method returns a list with all new client apps of this client app source.
        /// </summary>
        /// <returns>A list with all new client apps of this source</returns>
        List<ClientApp> ConsumeClientApps();
    }
}
