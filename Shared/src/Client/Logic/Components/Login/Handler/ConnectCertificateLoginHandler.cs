/*
 * Drives certificate sign-in to the controller. CheckPrerequisites loads the stored authentication
 * certificates and rejects the attempt when none exist or the platform cannot list them.
 * DefaultActionData fills the action with those certificates and a preselected one. HandleInput
 * puts the chosen certificate on the provider and calls the shared Login. Success finishes in
 * LoggingIn, an onboarding OTP reply creates a seed and finishes in OnBoardingOtp, and an error
 * message is put on the action with a request for new input.
 */
using System;
using System.Collections.Generic;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public class ConnectCertificateLoginHandler : ConnectLoginHandler<CertificateLoginAction>
    {
        private readonly IActionCenterProvider _actionCenter;

        /// <summary>
        /// Shared by CheckPrerequisites and DefaultActionData, and each of them reloads it from
        /// secure storage.
        /// </summary>
        private List<SecureCertificate> _certificates = new List<SecureCertificate>();

        private readonly CertificateProvider _provider;

        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;

        public ConnectCertificateLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi loginApi, CertificateProvider provider, ISettingsManager settingsManager, ISecureStorage secureStorage, LoginData loginData) :
            base(actionCenter, loginApi, loginData, new CertificateAuthenticationDisplayMessages())
        {
            _actionCenter = actionCenter;
            _provider = provider;
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
        }

        /// <summary>
        /// A service process always auto-logs in; otherwise the caller must allow it and the app's
        /// AutoSaml setting must be on, since this handler reads the AutoSaml flag for certificates
        /// too.
        /// </summary>
        protected override bool CanAutoLogin(bool allowAutoLogin) => _settingsManager.IsService || (allowAutoLogin && ActionCenter.AppSettings.AutoSaml);

        public override void CheckPrerequisites()
        {
            try
            {
                // The certificates are read here too, so a handler made after a failed attempt
                // does not find an empty list.
                _certificates = _secureStorage.FetchAuthenticationCertificates();
                // An empty store becomes a CertificateNotFound error instead of letting the
                // attempt go ahead with nothing to choose.
                if (_certificates.Count == 0)
                    throw new ErrorMessageException(DisplayMessages.CertificateNotFound);

                Log.Info($"Certificates found in the system: {_certificates.ToArrayString()}");
            }
            catch (NotImplementedException)
            {
                // A storage that throws NotImplementedException while listing certificates is
                // reported as CertificateNotSupported rather than as a crash.
                throw new ErrorMessageException(DisplayMessages.CertificateNotSupported);
            }
        }

        protected override void HandleCancel(CertificateLoginAction action)
        {
        }

        protected override void DefaultActionData(CertificateLoginAction action)
        {
            // Reloaded each time the form is filled, so the list matches what storage holds at
            // that moment.
            _certificates = _secureStorage.FetchAuthenticationCertificates();
            action.Certificates = _certificates;
            // Preselection first takes the certificate whose Id matches the provider's current
            // one; the null-conditional yields null when the provider has none. Only if that finds
            // nothing and a preferred name is set does it take the first certificate with that
            // name. For example, if the provider holds an Id that is no longer listed and the
            // preferred name is "A", the certificate named "A" is selected.
            action.SelectedCertificate = _certificates.Find(cert => cert.Id == _provider.SecureCertificate?.Id);
            var preferredCertificate = _settingsManager.PreferredAuthenticationCertificateName;
            if (action.SelectedCertificate == null && !string.IsNullOrEmpty(preferredCertificate))
            {
                action.SelectedCertificate = _certificates.Find(cert => cert.Name == preferredCertificate);
            }
        }

        protected override void HandleInput(CertificateLoginAction action)
        {
            // Written to the provider before the null check, so an empty selection also clears the
            // provider's certificate.
            _provider.SecureCertificate = action.SelectedCertificate;
            if (_provider.SecureCertificate == null)
            {
                Log.Info("No authentication certificate found.");
                action.ErrorMessage = new Ui.Types.ErrorMessage("No authentication certificate found.");
                RequestNewInput(action);
                return;
            }

            try
            {
                // Login can throw OnBoardingOtpException or ErrorMessageException, and the catches
                // below map each one to the next step.
                Login();
                // A service does not save the identity provider into the app settings after a
                // normal success.
                if (!_settingsManager.IsService)
                {
                    _actionCenter.AppSettings.Setup.UpdateIdentityProvider(_provider);
                }
                Finish(LoginState.LoggingIn);
            }
            catch (OnBoardingOtpException e)
            {
                LoginData.OnBoardingOtpMessage = e.OtpMessage;
                // Unlike the success path, the onboarding path saves the provider whether or not
                // the process runs as a service.
                _actionCenter.AppSettings.Setup.UpdateIdentityProvider(_provider);
                try
                {
                    // If creating the seed fails, the error is shown and input is requested again
                    // instead of finishing.
                    LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed();
                    Finish(LoginState.OnBoardingOtp);
                }
                catch (ErrorMessageException eme)
                {
                    action.ErrorMessage = eme.UiError.IfGlobalOtherwiseLocalError();
                    RequestNewInput(action);
                }
            }
            catch (ErrorMessageException e)
            {
                action.ErrorMessage = e.UiError.IfGlobalOtherwiseLocalError();
                RequestNewInput(action);
            }
        }

        protected override void RemoveErrorMessages(CertificateLoginAction action)
        {
        }
    }
}
