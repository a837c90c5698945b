/*
 * Runs a password re-entry prompt for a CredentialProvider through the action center when its
 * token needs renewal. While the prompt is open, the provider's RequireUiAction is true. On input,
 * the entered password replaces the stored one, the username is kept, and the flag is cleared
 * before done is called. DisplayErrorMessage re-posts the same prompt with an error, and CleanUp
 * withdraws the prompt and forgets it.
 */
using System;

using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class CredentialHandler : ProviderHandler
    {
        private readonly IActionCenterProvider _actionCenter;

        private RenewCredentialsAction _renewAction;

        public CredentialHandler(CredentialProvider provider, IActionCenterProvider actionCenter) : base(provider)
        {
            _actionCenter = actionCenter;
        }

        public override void CleanUp()
        {
            _actionCenter.RemoveRequest(_renewAction, false);
            // Clearing the field turns later DisplayErrorMessage calls into no-ops until a new
            // renewal starts.
            _renewAction = null;
        }

        public override void RenewToken(int timeLeft, Action done, bool useUi = true)
        {
            // Without UI, or with a provider of another type, done runs at once and the
            // credentials stay untouched.
            if (!useUi || !(Provider is CredentialProvider credentialProvider))
            {
                done();
                return;
            }
            _renewAction = new RenewCredentialsAction(Provider.Name);
            // Set before the prompt is posted, so anything reading the provider sees that user
            // input is pending.
            credentialProvider.RequireUiAction = true;
            _renewAction.OnUserInput += () =>
                                        {
                                            // Marks the prompt as processing and re-posts it
                                            // before the new credentials are built and done runs.
                                            _renewAction.ErrorMessage = null;
                                            _renewAction.Processing = true;
                                            _actionCenter.RequestNewInput(_renewAction);

                                            // A new Credentials object replaces the old one: the
                                            // username is kept and only the password comes from
                                            // the prompt.
                                            var credentials = new Credentials(credentialProvider.Credentials.Username,
                                                                              _renewAction.Password);
                                            credentialProvider.Credentials = credentials;
                                            // Cleared before done runs, so the login that done
                                            // triggers sees no pending UI action.
                                            credentialProvider.RequireUiAction = false;
                                            done();
                                        };
            _actionCenter.RequestNewInput(_renewAction);
        }

        public override void DisplayErrorMessage(ErrorMessage error)
        {
            if (_renewAction != null)
            {
                _renewAction.ErrorMessage = error;
                _renewAction.Processing = false;
                _actionCenter.RequestNewInput(_renewAction);
            }
        }

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties)
        {
            // Unlike the certificate variant, this needs no signing callback: the action only gets
            // the id, message and remedy data.
            return new EnterPasswordCredentialsAction(id, message, remedyProperties);
        }
    }
}
