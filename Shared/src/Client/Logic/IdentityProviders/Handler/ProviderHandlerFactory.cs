/*
 * Creates provider handlers by asking the provider itself, which chooses the handler type. SAML
 * providers call back into CreateSamlHandler, which is virtual so that a factory subclass can
 * supply a different SamlHandler.
 */
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class ProviderHandlerFactory
    {
        public ProviderHandler CreateProviderHandler(IActionCenterProvider actionCenterProvider, IdentityProvider provider)
        {
            var providerHandler = provider.CreateHandler(actionCenterProvider, this);
            return providerHandler;
        }

        public virtual SamlHandler CreateSamlHandler(SamlProvider samlProvider, IActionCenterProvider actionCenterProvider)
        {
            return new SamlHandler(samlProvider, actionCenterProvider);
        }
    }
}
