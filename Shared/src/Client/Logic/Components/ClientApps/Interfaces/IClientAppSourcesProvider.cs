using System.Collections.Generic;

namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    /// <summary>
    /// Gathers every registered client app source so they can be polled together.
    /// </summary>
    public interface IClientAppSourcesProvider
    {
        /// <summary>
        /// Client sources are providers which provide lists of client_apps gotten from their registered sources.
        /// Example is the EventBased client app source which provides client apps from the Empower session details event.
        /// </summary>
        IEnumerable<IClientAppSourceProvider> ClientAppSourceProviders { get; }
    }
}
