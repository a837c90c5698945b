/*
 * Callback signature carrying the new SiteConfig, used by ISiteStatusProvider.OnSiteConfigUpdated.
 */
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void SiteConfigUpdated(SiteConfig siteConfig);
}
