/*
 * Renews a SAML token by starting a local HTTP listener on a fixed port, opening the browser at
 * the provider's redirect URL, and waiting for the response to be posted back. When SamlService
 * reports a token, it is stored on the SamlProvider, done is called and the listener is disposed.
 * With UI, a RenewSamlTokenAction is posted first and the listener starts only when the user
 * responds; a repeated response tears down the previous listener before starting a new one.
 * _action and _samlListener are shared across these calls, and CleanUp releases both.
 */
using System;
using System.Net.Sockets;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Service;
using Shared.Communication.Rest.Server.Factory;
using Shared.Debug;
using Shared.Http.Server;
using Shared.Utility;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class SamlHandler : ProviderHandler
    {
        private readonly IActionCenterProvider _actionCenter;

        /// <summary>
        /// Fixed local port on which the HTTP server started by ListenToken receives the posted
        /// SAML response.
        /// </summary>
        private const int SamlPort = 29001;

        private HttpServer _samlListener;

        private IUserAction _action;

        public SamlHandler(SamlProvider provider, IActionCenterProvider actionCenter) : base(provider)
        {
            _actionCenter = actionCenter;
        }

        public override void CleanUp()
        {
            _actionCenter.RemoveRequest(_action, false);
            // Disposes any running listener as well, so no server is left on SamlPort after
            // cleanup.
            CleanUpSamlListener();
        }

        private void CleanUpSamlListener()
        {
            _samlListener?.Dispose();
            _samlListener = null;
        }

        public override void RenewToken(int timeLeft, Action done, bool useUi = true)
        {
            // A provider of any other type ends renewal at once through done.
            if (!(Provider is SamlProvider samlProvider))
            {
                done();
                return;
            }
            // Only absolute http or https URLs go ahead. Anything else, including null, is logged
            // and ends renewal through done with no token.
            if (!(Uri.TryCreate(samlProvider.RedirectUrl, UriKind.Absolute, out Uri uri) &&
                           (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)))
            {
                Log.Error("SAML provider has redirected to a non-http string. Cancelling. " +
                               $"Url: {samlProvider.RedirectUrl}");
                done();
                return;
            }

            // With UI the listener waits for the user's response to the action; without UI it
            // starts right away.
            if (useUi)
            {
                RenewTokenWithUi(samlProvider, done);
            }
            else
            {
                ListenToken(samlProvider, done);
            }
        }

        private void RenewTokenWithUi(SamlProvider samlProvider, Action done)
        {
            _action = new RenewSamlTokenAction(Provider.Name);
            _action.OnUserInput += () =>
            {
                if (_samlListener != null)
                {
                    // if we are here, then the action center says that the user pressed the retry button
                    // ("user requested a new input"), so we must emulate this in the listener logic:
                    CleanUpSamlListener();
                }
                // An ErrorMessageException raised while starting the listener is shown on the
                // action instead of leaving the input callback.
                try
                {
                    ListenToken(samlProvider, done);
                    _action.ErrorMessage = null;
                }
                catch (ErrorMessageException e)
                {
                    Log.Warn($"SAML token renewal failed '{e.Message}'");
                    _action.ErrorMessage = e.UiError.IfGlobalOtherwiseLocalError();
                }
                // Processing is cleared on both paths, so the prompt stays usable while the
                // browser flow runs.
                _action.Processing = false;
                _actionCenter.RequestNewInput(_action);
            };

            _actionCenter.RequestNewInput(_action);
        }

        public override void DisplayErrorMessage(Components.Ui.Types.ErrorMessage error)
        {
            if (_action != null)
            {
                _action.ErrorMessage = error;
                _action.Processing = false;
                _actionCenter.RequestNewInput(_action);
            }
        }

        /// <summary>
        /// Virtual so a subclass can replace how the token is received.
        /// </summary>
        protected virtual void ListenToken(SamlProvider provider, Action done)
        {
            Log.Info("Starting HTTP Server to receive SAML token.");

            // The AutoSaml setting is handed to the service, and its effect lies inside
            // SamlService.
            SamlService samlService = new SamlService(_actionCenter.AppSettings.AutoSaml);
            samlService.OnSamlTokenReceived += token =>
                {
                    // When an action exists, the prompt switches to processing while the token is
                    // forwarded.
                    if (_action != null)
                    {
                        _action.Processing = true;
                        _actionCenter.RequestNewInput(_action);
                    }

                    Log.Info("Received SAML token. Will send it to controller.");
                    Log.Debug("SAML Token length: " + (token.SAMLResponse?.Length ?? 0));
                    // The SAMLResponse is stored on the provider, where
                    // CreateAuthenticationContract reads it. done runs before the listener is
                    // disposed.
                    provider.Token = token.SAMLResponse;
                    done();
                    CleanUpSamlListener();
                };
            HttpServer samlListener = RestServerFactory.CreateWwwFormRestServer(SamlPort, samlService);
            try
            {
                samlListener.Start();
                // The field is set only after a successful start, so a failed start leaves no
                // listener behind for CleanUp.
                _samlListener = samlListener;
            }
            catch (SocketException e)
            {
                Log.Error($"SamlListener returned exception on start {e}, cleaning saml listeners");
                samlListener?.Dispose();
                CleanUpSamlListener();
                done();
                return;
            }

            Log.Info("Starting the browser to " + provider.RedirectUrl + ".");

            // The browser opens only after the listener is running, so the response has somewhere
            // to arrive.
            OpenBrowserAndNavigate(provider.RedirectUrl);
        }

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties)
        {
            return new EnterPasswordSamlAction(id, Provider.Name, message, remedyProperties);
        }

        /// <summary>
        /// Reopens the browser without starting a listener, so it relies on one left running by an
        /// earlier ListenToken.
        /// </summary>
        public void Retry(SamlProvider provider)
        {
            OpenBrowserAndNavigate(provider.RedirectUrl);
        }

        /// <summary>
        /// Virtual, like ListenToken, so a subclass can replace the browser launch.
        /// </summary>
        protected virtual void OpenBrowserAndNavigate(string url)
        {
            ProcessExecution.OpenUrl(url);
        }
    }
}
