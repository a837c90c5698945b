/*
 * Base for login actions. GoToSetup and GoToLogin are recorded before submitting with the
 * processing flag. It also exposes the first error and a ServiceResponse hook that subclasses
 * override to sign in automatically.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Service.Exceptions;
using System.Linq;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class LoginAction : ProcessingAction, ILoginAction
    {
        public bool GoToSetup { get; set; }
        public bool GoToLogin { get; set; }

        /// <summary>
        /// Alias for Processing: assigning false raises OnProcessingDone.
        /// </summary>
        public bool Authenticating
        {
            get => Processing;
            set => Processing = value;
        }

        public ErrorMessage GetErrorMessage()
        {
            // Returns the first entry, or null when the list is empty.
            return GetErrorMessages().FirstOrDefault();
        }

        public void SubmitWithLinks(bool goToSetup, bool goToLogin = false)
        {
            GoToSetup = goToSetup;
            GoToLogin = goToLogin;

            SubmitWithProcessing();
        }

        /// <summary>
        /// Routes this entry point to the same ServiceResponse logic.
        /// </summary>
        public void PlapResponse(IConfiguratorManager configurationManager)
        {
            ServiceResponse(configurationManager);
        }

        /// <inheritdoc />
        public virtual void ServiceResponse(IConfiguratorManager configurationManager)
        {
            // Login types that do not override this throw when an automatic response is requested.
            throw new ProviderNotSupportedException("Identity provider is not supported");
        }
    }
}
