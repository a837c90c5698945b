/*
 * Runs certificate re-authentication through the action center. RenewToken posts a
 * RenewCertificateAction, and the user's response marks it as processing and then calls the
 * caller's done callback. DisplayErrorMessage re-posts the same action with an error and
 * Processing cleared, and CleanUp withdraws it. The _action field links these calls, so they act
 * on the action from the latest RenewToken.
 */
using System;

using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class CertificateHandler : ProviderHandler
    {
        private readonly IActionCenterProvider _actionCenter;

        private RenewCertificateAction _action;

        public CertificateHandler(CertificateProvider provider, IActionCenterProvider actionCenter) : base(provider)
        {
            _actionCenter = actionCenter;
        }

        public override void CleanUp()
        {
            // Withdraws the pending renewal prompt from the action center. The _action field
            // itself is kept.
            _actionCenter.RemoveRequest(_action, false);
        }

        public override void RenewToken(int timeLeft, Action done, bool useUi = true)
        {
            // Without UI, or when the provider is not a CertificateProvider, renewal finishes at
            // once by calling done with nothing changed.
            if (!useUi || !(Provider is CertificateProvider certificateProvider))
            {
                done();
                return;
            }
            _action = new RenewCertificateAction(certificateProvider.Name);
            // The action is re-posted in processing state before done runs, so the prompt shows
            // progress while the caller retries.
            _action.OnUserInput += () =>
                                    {
                                        Done();
                                        return;

                                        void Done()
                                        {
                                            _action.ErrorMessage = null;
                                            _action.Processing = true;
                                            _actionCenter.RequestNewInput(_action);
                                            done();
                                        }
                                    };

            _actionCenter.RequestNewInput(_action);
        }

        public override void DisplayErrorMessage(ErrorMessage error)
        {
            // Does nothing until RenewToken has created an action. Otherwise it shows the error
            // and clears Processing so the user can act again.
            if (_action != null)
            {
                _action.ErrorMessage = error;
                _action.Processing = false;
                _actionCenter.RequestNewInput(_action);
            }
        }

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties)
        {
            // The delegate signs only when invoked, so each call signs a fresh timestamp. It
            // yields null if the provider is not a CertificateProvider.
            return new EnterPasswordCertificateAction(id, message, remedyProperties,
                                                      () => (Provider as CertificateProvider)?.CreateSignedData());
        }
    }
}
