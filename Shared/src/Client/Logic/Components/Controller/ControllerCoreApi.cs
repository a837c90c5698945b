/*
 * Fronts the controller's REST API with one shared fetcher, which ControllerFetcherFactory builds
 * from a controller URL, an API version, a CA certificate and the connection timeout fixed at
 * construction. Initialize or ReinitializeFetcher must run before the token, provider, certificate
 * and script calls. Each of those calls checks that a fetcher exists and then passes straight
 * through to it. CleanUp disposes and drops the fetcher, and the calls throw again until it is
 * reinitialized. Fetching the CA certificate works differently: it builds a short-lived fetcher of
 * its own and needs no initialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Factory;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Tokens;

using Shared.Client.Logic.Components.Controller.Contracts;


namespace Shared.Client.Logic.Components.Controller
{
    public class ControllerCoreApi : IVpnCertificateFetcher, ICaCertificateFetcher
    {
        private readonly ControllerFetcherFactory _factory;
        /// <summary>
        /// Null until Initialize or ReinitializeFetcher runs, and null again after CleanUp;
        /// IsInitialized and CheckInitialized both test exactly this.
        /// </summary>
        private IControllerFetcher _implementation;
        /// <summary>
        /// Handed to every fetcher the factory builds, including the temporary ones made by
        /// GetCaCertificate.
        /// </summary>
        private readonly int _connectionTimeout;

        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "This need a refactor with a good testsuite...")]
        private int ApiVersionInUse => 4;

        public bool IsInitialized => _implementation != null;

        public ControllerCoreApi(int connectionTimeout)
        {
            _connectionTimeout = connectionTimeout;
            _factory = new ControllerFetcherFactory();
        }

        public void Initialize(ControllerUrl controllerUrl, string caCertificate)
        {
            // Uses the fixed ApiVersionInUse, so unlike GetCaCertificate there is no fallback to
            // an older version here.
            ReinitializeFetcher(controllerUrl, ApiVersionInUse, caCertificate);
        }

        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion, string caCert)
        {
            // The old fetcher is disposed before its replacement is built, so repeated calls
            // release each previous fetcher instead of leaving it open.
            _implementation?.Dispose();
            _implementation = CreateFetcherImpl(controllerUrl, apiVersion, caCert);
        }

        public void CleanUp()
        {
            if (_implementation != null)
            {
                _implementation.Dispose();
                _implementation = null;
            }
        }

        /// <summary>
        /// Every pass-through method calls this first, so a missing fetcher fails with
        /// InvalidOperationException instead of a NullReferenceException.
        /// </summary>
        private void CheckInitialized()
        {
            if (_implementation == null)
            {
                throw new InvalidOperationException("Controller API is not initialized");
            }
        }

        private IControllerFetcher CreateFetcherImpl(ControllerUrl controllerUrl, int apiVersion, string caCert)
        {
            return _factory.CreateControllerFetcher(apiVersion, controllerUrl, caCert, _connectionTimeout);
        }

        public string GetNextCaCertificate(ClaimsToken claimsToken)
        {
            CheckInitialized();
            return _implementation.GetNextCaCertificate(claimsToken);
        }

        /// <summary>
        /// Tries version 4 first; if the controller reports it as incompatible, retries once with
        /// the MaxVersion carried by the exception, e.g. a controller whose maximum is 3 fails the
        /// first call and is asked again with 3. Any failure of the retry, including another
        /// incompatibility, propagates to the caller.
        /// </summary>
        public string GetCaCertificate(ControllerUrl controllerUrl)
        {
            try
            {
                return GetCaCertificate(controllerUrl, ApiVersionInUse);
            }
            catch (ControllerApiVersionIncompatibleException ex)
            {
                return GetCaCertificate(controllerUrl, ex.MaxVersion);
            }
        }

        private string GetCaCertificate(ControllerUrl controllerUrl, int apiVersion)
        {
            // Each call builds a throwaway fetcher with no CA certificate and disposes it in the
            // using block, leaving the shared fetcher untouched, which is why this works before
            // Initialize.
            using (var controllerFetcher = CreateFetcherImpl(controllerUrl, apiVersion, null))
            {
                return controllerFetcher.GetCaCertificate();
            }
        }

        public List<IdentityProvider> GetProviderNames()
        {
            CheckInitialized();
            return _implementation.GetProviderNames();
        }

        public IdentityProvider GetIdentityProviderByName(string name)
        {
            CheckInitialized();
            return _implementation.GetProviderByName(name);
        }

        public IdentityProvider GetIdentityProviderById(Guid id)
        {
            CheckInitialized();
            return _implementation.GetProviderById(id);
        }

        public string SignVpnCertificate(ClaimsToken token, string rsaPublicKey)
        {
            CheckInitialized();
            return _implementation.SignVpnCertificate(token, rsaPublicKey);
        }

        public List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload)
        {
            CheckInitialized();
            return _implementation.DownloadScripts(claimsToken, scriptsToDownload);
        }

        public AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string onBoardingCookie)
        {
            CheckInitialized();
            return _implementation.GetClaimsToken(provider, deviceInfo, claimsToken, onBoardingCookie);
        }

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
        {
            CheckInitialized();
            return _implementation.RefreshClaimsToken(claimsToken);
        }

        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
        {
            CheckInitialized();
            return _implementation.GetEnterPasswordClaimsToken(claimsToken, info);
        }

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
        {
            CheckInitialized();
            return _implementation.GetOtpAuthenticationClaimsToken(claimsToken, info);
        }

        /// <summary>
        /// The timeout argument is passed on as the fetcher's extra timeout for this one request.
        /// </summary>
        public AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string radiusState, int timeout)
        {
            CheckInitialized();
            return _implementation.OnBoardWithOtp(provider, deviceInfo, otp, radiusState, timeout);
        }

        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
        {
            CheckInitialized();
            return _implementation.InitializeOtpSeed(claimsToken, providerId, password);
        }

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            CheckInitialized();
            return _implementation.InitializeOnBoardingOtpSeed(provider, deviceInfo);
        }

        public AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken)
        {
            CheckInitialized();
            return _implementation.Authorize(claimsToken, untrustedClaimsToken);
        }
    }
}
