/*
 * Base class for the per-provider handlers that renew tokens, show errors and build enter-password
 * actions. Each handler is bound to the provider given at construction and reaches it through
 * Provider. Completion of a renewal is signalled through the done callback, and CleanUp does
 * nothing unless overridden.
 */
using System;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public abstract class ProviderHandler
    {
        internal readonly IdentityProvider Provider;

        public abstract void RenewToken(int timeLeft, Action done, bool useUi = true);

        public abstract void DisplayErrorMessage(ErrorMessage error);

        public abstract IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties);

        protected ProviderHandler(IdentityProvider provider)
        {
            Provider = provider;
        }

        public virtual void CleanUp()
        {
        }
    }
}
