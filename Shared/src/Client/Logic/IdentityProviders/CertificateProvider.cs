/*
 * Handles certificate sign-in: the login contract carries no password, only a SignedData bundle
 * made by signing a client timestamp with the stored SecureCertificate. SecureCertificate must be
 * set before signing, by the property, by deserialization or by CopySettings; without it,
 * CreateSignedData throws CryptographicException. The provider creates a CertificateHandler for
 * token renewal and a ConnectCertificateLoginHandler for login. Its RememberMe value is turned
 * into the certificate's PIN requirement rather than stored.
 */
using System;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.IdentityProviders
{
    [Serializable]
    [DataContract]
    public class CertificateProvider : IdentityProvider, IRememberMe
    {
        public override string AuthenticationFailureMessage => DisplayMessages.CertificateFailed;

        [DataMember(Name = "type")]
        public override string Type => "CertificateProvider";

        [DataMember(Name = "secureCertificate")]
        public SecureCertificate SecureCertificate { get; set; }

        /// <summary>
        /// SecureCertificate starts unset, so until it is assigned RequireUiAction reports true and
        /// CreateSignedData throws.
        /// </summary>
        public CertificateProvider(string name, string displayName) : base(name, displayName)
        {
        }

        public override void CopySettings(IdentityProvider other)
        {
            if (other is CertificateProvider provider)
            {
                // Takes over the other provider's SecureCertificate. A provider of any other type
                // is ignored and leaves this one unchanged.
                SecureCertificate = provider.SecureCertificate;
            }
        }

        /// <summary>
        /// Data and Signature encode the very same timestamp bytes that were signed, so decoding
        /// Data from Base64 gives exactly the signed payload.
        /// </summary>
        public SignedData CreateSignedData()
        {
            if (SecureCertificate == null)
            {
                throw new System.Security.Cryptography.CryptographicException(DisplayMessages.CertificateSignError);
            }

            // Client-generated timestamp
            byte[] utcTime = SecureCertificate.GetUtcTime();
            string data = Convert.ToBase64String(utcTime);
            byte[] signature = SecureCertificate.SignData(utcTime);
            // A null signature is handled like a missing certificate and raises the same
            // sign-error message.
            if (signature == null)
            {
                throw new System.Security.Cryptography.CryptographicException(DisplayMessages.CertificateSignError);
            }

            string signatureB64 = Convert.ToBase64String(signature);
            // The certificate travels in DER form, Base64-encoded, next to the signature, so one
            // contract holds everything needed to check it.
            string certificate = Convert.ToBase64String(SecureCertificate.FetchDer());
            return new SignedData
            {
                Data = data,
                Certificate = certificate,
                Signature = signatureB64
            };
        }

        public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
        {
            // Signing happens here, so building the contract can throw CryptographicException
            // before any LoginContract exists.
            SignedData signedData = CreateSignedData();
            return new LoginContract
            {
                ProviderName = Name,
                DeviceId = deviceInfo.DeviceId,
                Platform = deviceInfo.Platform,
                Hostname = deviceInfo.MachineName,
                SignedData = signedData
            };
        }

        /// <summary>
        /// With no certificate, UI action is required; otherwise the certificate's PIN requirement
        /// decides.
        /// </summary>
        public override bool RequireUiAction => SecureCertificate?.RequiresPin ?? true;

        #region Implementation of IRememberMe

        public bool RememberMe
        {
            // Reading always returns false, whatever was set. The setter only changes the
            // certificate.
            get { return false; }
            set
            {
                if (SecureCertificate == null)
                {
                    return;
                }

                // Setting true clears RequiresPin and setting false restores it. The value is
                // ignored while no certificate is set.
                SecureCertificate.RequiresPin = !value;
            }
        }

        #endregion

        public override string CreateDistinguishedOnBoardingCookieKey()
        {
            // The key is Name, a hyphen, then the certificate's name, so SecureCertificate has to
            // be set before this is called.
            return base.CreateDistinguishedOnBoardingCookieKey(SecureCertificate.Name);
        }

        public override ProviderHandler CreateHandler(IActionCenterProvider actionCenter, ProviderHandlerFactory factory)
        {
            return new CertificateHandler(this, actionCenter);
        }

        public override ILoginHandler CreateLoginHandler(
            IActionCenterProvider actionCenter, 
            IControllerLoginApi controllerLoginApi, 
            ProviderHandlerFactory providerHandlerFactory, 
            App.Interfaces.ISettingsManager settingsManager, 
            App.Interfaces.ISecureStorage secureStorage, 
            Components.Login.LoginData loginData)
        {
            return new ConnectCertificateLoginHandler(actionCenter, controllerLoginApi, this, settingsManager, secureStorage, loginData);
        }

        /// <summary>
        /// The null-conditional keeps this usable with no certificate and yields just "Certificate:
        /// ".
        /// </summary>
        public override string ToString() => "Certificate: " + SecureCertificate?.Name;
    }
}
