/*
 * Builds the LoginDataContract for the login screen from the current view action: the shared setup
 * contract, a login view description and MFA enrollment data. The view type is chosen from the
 * action's concrete class. When the action matches none of the listed classes, the type comes from
 * the identity provider of the selected setup profile, and it ends at setup if that provider is
 * not listed either. Each Get helper reads one field when the action implements the matching
 * interface or class, and otherwise returns false or null.
 */
using System.Linq;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    public class LoginView
    {
        /// <summary>
        /// This string-valued view type is sent as Type in LoginViewContract. Each static property
        /// creates a new instance on every access, so instances must be compared by Value, not by
        /// reference.
        /// </summary>
        public class ViewType
        {
            private ViewType(string value)
            {
                Value = value;
            }

            public string Value { get; }

            public static ViewType Setup => new ViewType("setup");

            public static ViewType Credentials => new ViewType("credentials");

            public static ViewType Saml => new ViewType("saml");

            public static ViewType Certificate => new ViewType("certificate");
            
            public static ViewType MfaFido2 => new ViewType("mfaFido2");
            public static ViewType MfaPush => new ViewType("mfaPush");
            public static ViewType MfaCode => new ViewType("mfaCode");
        }

        private readonly EmpowerActionCenter _empowerActionCenter;

        public LoginView(EmpowerActionCenter empowerActionCenter)
        {
            _empowerActionCenter = empowerActionCenter;
        }

        private LoginViewContract CreateLoginContract(IViewAction viewAction)
        {
            var viewType = ViewFromAction(viewAction).Value;

            return new LoginViewContract
            {
                RememberMe = GetRememberMe(viewAction),
                Type = viewType,
                CertificateLogin = GetCertificateLogin(viewAction),
                ExternalProcessing = GetExternalProcessing(viewAction),
                ExternalErrorMessage = GetExternalErrorMessage(viewAction),
                LogoutMessage = GetLogoutMessage(viewAction),
                UseStoredCredentials = GetUseStoredCredentials(viewAction),
                Username = GetUsername(viewAction),
            };
        }

        private static bool GetRememberMe(IViewAction viewAction)
        {
            if (viewAction is IAuthenticationsAction authenticationProviderAction)
            {
                return authenticationProviderAction.RememberMe;
            }

            return false;
        }

        private static string GetLogoutMessage(IViewAction viewAction)
        {
            if (viewAction is ILoginAction loginAction)
            {
                return loginAction.LogoutErrorMessage?.Message;
            }

            return null;
        }

        private static bool GetUseStoredCredentials(IViewAction viewAction)
        {
            if (viewAction is CredentialsLoginAction loginAction)
            {
                return loginAction.UseStoredCredentials;
            }

            return false;
        }

        private static string GetUsername(IViewAction viewAction)
        {
            if (viewAction is CredentialsLoginAction loginAction)
            {
                return loginAction.Username;
            }

            return null;
        }

        private static bool GetExternalProcessing(IViewAction viewAction)
        {
            if (viewAction is IProcessingAction processingAction)
            {
                return processingAction.Processing;
            }

            return false;
        }

        /// <summary>
        /// GetErrorMessage may return null; the null-conditional turns that into a null message
        /// instead of throwing.
        /// </summary>
        private static string GetExternalErrorMessage(IViewAction viewAction)
        {
            if (viewAction is ILoginAction loginAction)
            {
                return loginAction.GetErrorMessage()?.Message;
            }

            return null;
        }

        /// <summary>
        /// For an onboarding OTP action, FIDO2 is checked before push, so an action with both flags
        /// gives mfaFido2 and an action with neither flag gives mfaCode.
        /// </summary>
        private ViewType ViewFromAction(IViewAction viewAction)
        {
            switch (viewAction)
            {
                case SamlLoginAction _:
                    return ViewType.Saml;
                case CredentialsLoginAction _:
                    return ViewType.Credentials;
                case CertificateLoginAction _:
                    return ViewType.Certificate;
                case OnBoardingOtpAction onBoardingOtpAction:
                    if (onBoardingOtpAction.FIDO2)
                    {
                        return ViewType.MfaFido2;
                    }

                    if (onBoardingOtpAction.Push)
                    {
                        return ViewType.MfaPush;
                    }
                    
                    return ViewType.MfaCode;
            }
            // Any other action, including a null one (type patterns never match null), falls
            // through to the identity provider of the stored selected profile, which is read again
            // on each call.
            var idp = _empowerActionCenter.AppSettings.Setup.SelectedProfile.IdentityProvider;

            return ViewFromStoredConfig(idp);
        }

        /// <summary>
        /// Maps the stored provider class to the same view strings the actions produce; a null or
        /// unlisted provider gives setup.
        /// </summary>
        private ViewType ViewFromStoredConfig(IdentityProvider provider)
        {
            switch (provider)
            {
                case CredentialProvider _:
                    return ViewType.Credentials;
                case CertificateProvider _:
                    return ViewType.Certificate;
                case SamlProvider _:
                    return ViewType.Saml;
            }

            return ViewType.Setup;
        }

        /// <summary>
        /// Certificate data is produced only for a CertificateLoginAction. Each certificate's Id is
        /// sent as its thumbprint, and SelectedCertificateThumbprint is null when no certificate is
        /// selected.
        /// </summary>
        private static CertificateLoginContract GetCertificateLogin(IViewAction viewAction)
        {
            if (viewAction is CertificateLoginAction certLoginAction)
            {
                return new CertificateLoginContract
                {
                    Certificates = certLoginAction.Certificates.Select(cert => new CertificateContract
                    {
                        Name = cert.Name,
                        Thumbprint = cert.Id,
                        Issuer = cert.Issuer,
                        SubjectAlternativeName = cert.SubjectAlternativeName,
                    }).ToList(),
                    SelectedCertificateThumbprint = certLoginAction.SelectedCertificate?.Id,
                };
            }

            return null;
        }

        /// <summary>
        /// The fields start as empty strings, so an action that is not an onboarding OTP action
        /// still yields an MfaContract, with all four fields empty rather than null.
        /// </summary>
        private static MfaContract CreateMfaContract(IViewAction viewAction)
        {
            var message = "";
            var barcode = "";
            var secret = "";
            var otpAuthUrl = "";

            if (viewAction is OnBoardingOtpAction otpAction)
            {
                message = otpAction.Message;
                barcode = otpAction.Barcode;
                secret = otpAction.Secret;
                otpAuthUrl = otpAction.OtpAuthUrl;
            }

            return new MfaContract
            {
                OtpBarcode = barcode,
                OtpMessage = message,
                OtpSecret = secret,
                OtpAuthUrl = otpAuthUrl,
            };
        }

        /// <summary>
        /// All three parts are always filled; CertificateLogin and the other login fields that do
        /// not apply to the action come back as null or false.
        /// </summary>
        public LoginDataContract GetContract(IViewAction viewAction)
        {
            return new LoginDataContract
            {
                Setup = EmpowerOutgoingContractLogic.CreateSetupContract(_empowerActionCenter),
                LoginView = CreateLoginContract(viewAction),
                Mfa = CreateMfaContract(viewAction),
            };
        }
    }
}
