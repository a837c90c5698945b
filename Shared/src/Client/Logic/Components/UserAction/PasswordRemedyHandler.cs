/*
 * Handles password remedies that can be answered with typed credentials, a SAML token or a
 * certificate signature. Consume asks Logic for a provider handler, keeps the handler and its
 * provider in fields, and lets the handler create the matching enter-password action. Process
 * picks a path by the action's concrete type, builds an EnterPasswordInfo and passes it to
 * ValidateEnterPassword, which shows success feedback or puts the error back on the action. Only
 * one provider handler is held at a time; it is cleaned up before it is replaced, on cancel, and
 * around the SAML token renewal.
 */
using System.Security.Cryptography;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Password-specific implementations for remedies
    /// </summary>
    public class PasswordRemedyHandler : UserActionLifeCycleHandler
    {
        /// <summary>
        /// _providerHandler is the live handler and is cleaned up whenever it is replaced.
        /// _provider outlives it, so the SAML path can build a new handler later. Both belong to
        /// this handler instance, so a later Consume replaces them.
        /// </summary>
        private ProviderHandler _providerHandler;
        private IdentityProvider _provider;

        public PasswordRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
        {

        }

        public override void Consume(Interfaces.IConsumable action, Types.ConsumableProperties props)
        {
            if (action is RemedyEnterPassword enterPassword)
            {
                var providerHandler = Logic.CreateProviderHandler(enterPassword.RemedyProperties.ProviderId);
                // If there is no handler for the provider id, the remedy is dropped without
                // showing anything.
                if (providerHandler == null)
                {
                    return;
                }

                _provider = providerHandler.Provider;
                CleanUpProviderHandler();
                _providerHandler = providerHandler;
                var userAction = providerHandler.CreateEnterPasswordAction(enterPassword.ActionIdentifier, 
                                                                           enterPassword.Message, 
                                                                           enterPassword.RemedyProperties);
                RequestAction(userAction, props);

                // Attached after RequestAction, so it runs in addition to the base class's cancel
                // handler that removes the request.
                userAction.OnCancel += CleanUpProviderHandler;
            }
        }

        private void CleanUpProviderHandler()
        {
            _providerHandler?.CleanUp();
            _providerHandler = null;
        }

        private void HandleEnterPasswordSamlResult(EnterPasswordSamlAction action)
        {
            CleanUpProviderHandler();
            // The handler from Consume is discarded and a new one is built from the saved
            // provider, so token renewal always starts from a fresh handler.
            _providerHandler = Logic.CreateProviderHandlerFromProvider(_provider);
            try
            {
                // The callback first checks that the handler still holds a SamlProvider with a
                // token, and shows an internal error if not. With a token, it cleans up the
                // handler, shows the action as busy by passing true, and then lets
                // ValidateEnterPassword report the result.
                _providerHandler?.RenewToken(0, () => {
                    if (!(_providerHandler?.Provider is SamlProvider samlProvider) || samlProvider.Token == null)
                    {
                        CleanUpProviderHandler();
                        action.ErrorMessage = new ErrorMessage(DisplayMessages.InternalError);
                        Logic.RequestNewInput(action);
                        return;
                    }

                    var enterPasswordInfo = EnterPasswordInfo.Saml(action.RemedyProperties, samlProvider.Token);

                    CleanUpProviderHandler();

                    Logic.RequestNewInput(action,true);
                    ValidateEnterPassword(action, enterPasswordInfo);
                }, false);
            }
            catch (Exceptions.ErrorMessageException e)
            {
                // Only an ErrorMessageException thrown out of RenewToken itself is caught here;
                // its text is shown on the action.
                Debug.Log.Warn($"SAML token renewal failed '{e.Message}'");
                action.ErrorMessage = e.UiError.IfGlobalOtherwiseLocalError();
            }

            // Runs after RenewToken returns on both paths and sends the action's current state to
            // the UI, including any error set in the catch.
            Logic.RequestNewInput(action);
        }

        private void HandleEnterPasswordCredentialResult(EnterPasswordCredentialsAction credentialsAction)
        {
            var enterPasswordInfo = EnterPasswordInfo.Credentials(credentialsAction.RemedyProperties, credentialsAction.Password);
            ValidateEnterPassword(credentialsAction, enterPasswordInfo);
        }

        private void HandleEnterPasswordCertificateResult(EnterPasswordCertificateAction certificationAction)
        { 
            try 
            {
                EnterPasswordInfo enterPasswordInfo;
                // Invoking CreateSignedDataFunction produces the signed data. A
                // CryptographicException thrown while signing or validating becomes the action's
                // error, and the prompt is requested again.
                enterPasswordInfo = EnterPasswordInfo.Certificate(certificationAction.RemedyProperties, 
                                                                  certificationAction.CreateSignedDataFunction.Invoke());
                ValidateEnterPassword(certificationAction, enterPasswordInfo);

            }
            catch (CryptographicException e)
            {
                certificationAction.ErrorMessage = new ErrorMessage(e.Message);
                Logic.RequestNewInput(certificationAction);
                return;
            }
        }

        private void ValidateEnterPassword(IUserAction enterPasswordAction, EnterPasswordInfo enterPasswordInfo)
        {
            // Logic decides whether the password is valid. On failure, its error object is shown
            // on the action and the same prompt is requested again, so the user can retry.
            if (Logic.ValidateEnterPassword(enterPasswordInfo, out var error))
            {
                ShowSuccessfulFeedback(enterPasswordAction);
                return;
            }

            enterPasswordAction.ErrorMessage = error;
            Logic.RequestNewInput(enterPasswordAction);
        }

        public override void Process(IUserAction action)
        {
            // Three separate type checks send each result type to its own handler; other action
            // types are ignored.
            if (action is EnterPasswordCredentialsAction credentialsAction)
            {
                HandleEnterPasswordCredentialResult(credentialsAction);
            }

            if (action is EnterPasswordSamlAction samlAction)
            {
                HandleEnterPasswordSamlResult(samlAction);
            }

            if (action is EnterPasswordCertificateAction certificateAction)
            {
                HandleEnterPasswordCertificateResult(certificateAction);
            }
        }
    }
}
