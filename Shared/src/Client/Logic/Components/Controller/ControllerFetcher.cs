/*
 * Calls the controller's REST endpoints through a single IRestFetcher and names each endpoint with
 * a "METHOD:path" string. Calls made for a signed-in user turn the claims token into a base64 JSON
 * bearer value through CreateAuthorizationHeader; Authorize can add an untrusted claims token to
 * that value. Every request goes through Request, which rethrows a 406 Not Acceptable reply as
 * ControllerApiVersionIncompatibleException carrying the controller's error contract.
 * Authentication replies are unpacked into AuthenticationResponse, and OTP initialization replies
 * become an IOtpSeed through OtpSeedContractExtension. The only mutable state is _oldController,
 * which records that this controller needs GET for OTP seed initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Shared.Debug;

using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Tokens.Contracts;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Http.Exceptions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Header object handed to the fetcher; its Authorization property holds the value built by
    /// CreateAuthorizationBearer.
    /// </summary>
    public class AuthorizationHeader
    {
        public string Authorization { get; set; }
    }

    public class ControllerFetcher : IControllerFetcher, IDisposable
    {
        const string UriAuthentication = "/authentication/";
        const string UriAuthenticationRefresh = "/authentication/refresh-token";
        /// <summary>
        /// Query-string form used by the GET fallback; OldInitializeOtpSeed fills {0} with the
        /// provider id.
        /// </summary>
        const string UriInitializeOtpSeedGet = "/authentication/otp/initialize/?provider_id={0}"; // only here only for backward compatibility
        const string UriInitializeOtpSeedPost = "/authentication/otp/initialize/";
        const string UriOtpAuthentication = "/authentication/otp/";
        const string UriInitializeOnBoardingOtpSeed = "/authentication/on-boarding/otp/initialize/";
        const string UriOnBoardingOtpAuthentication = "/authentication/on-boarding/otp/";
        const string UriAuthorization = "/authorization/";
        const string UriEnterPassword = "/authentication/enter-password";
        const string UriSignCertificate = "/certificate-authority/csr/client/";
        const string UriCaCertificate = "/certificate-authority/ca/";
        const string UriNextCaCertificate = "/certificate-authority/ca/next";
        const string UriProviderNames = "/identity-providers/";
        const string UriProviderNamesId = "/identity-providers/by-id/";
        const string UriDeviceScriptsDownload = "/device-scripts/download";

        /// <summary>
        /// Owned by this instance, since Dispose disposes it.
        /// </summary>
        private readonly IRestFetcher _fetcher;

        // Workaround to auto-detect a legacy backend that don't support post-for-GET.
        private bool _oldController;

        public ControllerFetcher(IRestFetcher fetcher)
        {
            _fetcher = fetcher;
        }

        public void Dispose()
        {
            _fetcher?.Dispose();
        }

        /// <summary>
        /// Builds the header from the claims token alone, or from the claims token together with
        /// the untrusted claims token once TokenParser has converted it; Authorize is the only
        /// caller that passes the second token. claimsToken is dereferenced unconditionally, so it
        /// must not be null.
        /// </summary>
        private static AuthorizationHeader CreateAuthorizationHeader(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken = null)
        {
            AuthTokenContract claimsTokenContract;
            if (untrustedClaimsToken != null)
            {
                claimsTokenContract = new AuthTokenContract
                {
                    ClaimsToken = claimsToken.Token,
                    UntrustedClaimsToken = TokenParser.CreateUntrustedClaimsToken(untrustedClaimsToken)
                };
            }
            else
            {
                claimsTokenContract = new AuthTokenContract
                {
                    ClaimsToken = claimsToken.Token
                };
            }

            return new AuthorizationHeader
            {
                Authorization = CreateAuthorizationBearer(claimsTokenContract)
            };
        }

        /// <summary>
        /// Serializes the contract to JSON, encodes it as UTF-8, base64-encodes the bytes and
        /// prefixes "Bearer ". For example, a 3-byte JSON text becomes 4 base64 characters, giving
        /// "Bearer " followed by those 4 characters.
        /// </summary>
        private static string CreateAuthorizationBearer(AuthTokenContract claimsTokenContract)
        {
            var json = Serializer.ToJson(claimsTokenContract);
            var authHeader = Encoding.UTF8.GetBytes(json);
            return "Bearer " + Convert.ToBase64String(authHeader);
        }

        private TOut Request<TOut, TIn>(string location, TIn data, object header, int extraTimeout = 0)
            where TOut : new()
        {

            // Wraps a single header in a one-element array; a null header becomes a null array
            // rather than an array holding null, so the fetcher gets no header list at all.
            return Request<TOut, TIn>(location, data, header != null ? new[] { header } : null, extraTimeout);
        }

        private TOut Request<TOut, TIn>(string location, TIn data, object[] headers = null, int extraTimeout = 0)
            where TOut : new()
        {
            try
            {
                // extraTimeout is handed to the fetcher unchanged, and 0 is the default for calls
                // that set none.
                return _fetcher.Fetch<TOut, TIn>(location, data, headers, extraTimeout);
            }
            catch (HttpNotAcceptableException ex)
            {
                // A 406 reply is rethrown as ControllerApiVersionIncompatibleException, with its
                // body translated into the controller error contract;
                // ControllerCoreApi.GetCaCertificate catches this type and retries with its
                // MaxVersion.
                var contract = ControllerErrorContract.TranslateControllerHttpBody(ex.Body);
                throw new ControllerApiVersionIncompatibleException(ex.Message, ex, contract);
            }
        }

        private AuthenticationResponse RequestAuthenticationResponse<TContract>(TContract authenticationContract, AuthorizationHeader authorizationHeader, string location, int extraTimeout = 0)
        {
            // Always a POST; authorizationHeader may be null, as it is for OTP on-boarding.
            var responseContract = Request<AuthenticationResponseContract, TContract>(
                HttpMethods.POST + ":" + location,
                authenticationContract,
                authorizationHeader,
                extraTimeout);

            // Only the raw claims token string is parsed, by TokenParser; every other reply field
            // is copied across as it is.
            return new AuthenticationResponse(
                TokenParser.ParseClaimsToken(responseContract.ClaimsToken),
                responseContract.OnDemandClaims,
                responseContract.DeviceScriptChecksums,
                responseContract.OnBoardingCookie,
                responseContract.DnsServers,
                responseContract.DnsSearchDomains,
                responseContract.FipsEnabled,
                responseContract.BlockLocalDnsRequests,
                responseContract.PasswordWarning,
                responseContract.InactivityTimeoutMinutes);
        }

        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
        {
            // Once this controller has rejected the POST form, every later call on this instance
            // goes straight to the GET form; a newly built fetcher starts again with POST.
            if (_oldController)
            {
                return OldInitializeOtpSeed(claimsToken, providerId);
            }

            // Post for GET
            Log.Trace("[InitializeOtpSeed]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            try
            {
                // The password and the provider id, as its Guid string form, travel in the POST
                // body.
                var response = Request<OtpInitializationResponseContract, object>(
                    HttpMethods.POST + ":" + UriInitializeOtpSeedPost,
                    new OtpInitializeRequestContract
                    {
                     UserPassword = password,
                     ProviderId = providerId.ToString()
                    },
                    authorizationHeader);
                return response.ToSeed();
            }
            catch (HttpNotAllowedException)
            {
                // An HttpNotAllowedException switches this instance to the GET form for good, and
                // the retry through OldInitializeOtpSeed drops the password because the GET form
                // has no place for it.
                _oldController = true;
                Log.Info("OTP initialization with POST is not supported on this controller. Will try GET.");
                return OldInitializeOtpSeed(claimsToken, providerId);
            }
        }

        private IOtpSeed OldInitializeOtpSeed(ClaimsToken claimsToken, Guid providerId)
        {
            Log.Trace("[InitializeOtpSeed]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            // A GET with the provider id in the query string and no body; the user's password is
            // not sent.
            var response = Request<OtpInitializationResponseContract, object>(
                HttpMethods.GET + ":" + string.Format(UriInitializeOtpSeedGet, providerId),
                null,
                authorizationHeader);
            return response.ToSeed();
        }

        public AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string onBoardingCookie)
        {
            Log.Debug($"[GetClaimsToken: credentials '{provider}']");

            // The provider builds the login contract from the device info, and the on-boarding
            // cookie passed in is attached to that contract.
            var loginContract = provider.CreateAuthenticationContract(deviceInfo);
            loginContract.OnBoardingCookie = onBoardingCookie;

            AuthorizationHeader authorizationHeader = null;
            // A header is attached only when a claims token is supplied, so a login without one
            // goes out unauthenticated.
            if (claimsToken != (ClaimsToken)null)
            {
                authorizationHeader = CreateAuthorizationHeader(claimsToken);
            }

            return RequestAuthenticationResponse(loginContract, authorizationHeader, UriAuthentication);
        }

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
        {
            Log.Debug("[RefreshClaimsToken]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            // There is no body: the claims token in the header is the one refreshed, and only the
            // new claims token is kept from the reply.
            var responseContract = Request<AuthenticationResponseContract, AuthTokenContract>(
                HttpMethods.GET + ":" + UriAuthenticationRefresh,
                null,
                authorizationHeader);
            return TokenParser.ParseClaimsToken(responseContract.ClaimsToken);
        }

        public AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken = null)
        {
            Log.Debug($"[GetEntitlementToken: claimsToken '{claimsToken}', '{untrustedClaimsToken}']");
            // The only call that can put the untrusted claims token into the bearer value; both
            // tokens travel in the header of a GET with no body.
            var authorizationHeader = CreateAuthorizationHeader(claimsToken, untrustedClaimsToken);

            var responseContract = Request<AuthorizationResponseContract, AuthTokenContract>(
                HttpMethods.GET + ":" + UriAuthorization,
                null,
                authorizationHeader);

            return TokenParser.ParseAuthorizationData(responseContract);
        }

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            Log.Trace("[InitializeOnBoardingOtpSeed]");

            // Sent with no authorization header; the provider's login contract is the only
            // credential.
            var loginContract = provider.CreateAuthenticationContract(deviceInfo);
            var response = Request<OtpInitializationResponseContract, LoginContract>(
                HttpMethods.POST + ":" + UriInitializeOnBoardingOtpSeed,
                loginContract);
            return response.ToSeed();
        }

        public AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string onBoardingRadiusState, int extraTimeout)
        {
            Log.Trace("[OnBoardWithOtp]");

            var loginContract = provider.CreateAuthenticationContract(deviceInfo);

            // The OTP and the RADIUS state are attached to the login contract, and extraTimeout
            // lengthens the wait for this one request.
            loginContract.Otp = new OnBoardingOtp()
            {
                Otp = otp,
                State = onBoardingRadiusState
            };

            return RequestAuthenticationResponse(loginContract, null, UriOnBoardingOtpAuthentication, extraTimeout);
        }

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
        {
            Log.Debug($"[GetOtpAuthenticationClaimsToken: '{info}']");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);

            OtpContract originalContract;
            // A non-empty State selects the RADIUS contract that carries that State; a null or
            // empty State sends the plain OTP contract. In both cases only the claims token is
            // taken from the reply.
            if (!string.IsNullOrEmpty(info.State))
            {
                originalContract = new RadiusOtpContract
                {
                    ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                    Otp = info.Otp,
                    ProviderId = info.RemedyProperties.ProviderId,
                    State = info.State
                };
            }
            else
            {
                originalContract = new OtpContract
                {
                    ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                    Otp = info.Otp,
                    ProviderId = info.RemedyProperties.ProviderId
                };
            }

            // info.Timeout is passed as this request's extra timeout.
            var authResponse = RequestAuthenticationResponse(originalContract, authorizationHeader, UriOtpAuthentication, info.Timeout);
            return authResponse.ClaimsToken;
        }

        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
        {
            Log.Debug($"[GetEnterPasswordClaimsToken: '{info}']");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);

            // An empty Guid provider id is sent as null rather than as a Guid string, and only the
            // claims token is kept from the reply.
            var originalContract = new EnterPasswordContract
            {
                ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                SamlResponse = info.SamlToken,
                SignedData = info.SignedData,
                Password = info.Password,
                ProviderId = info.RemedyProperties.ProviderId == Guid.Empty ? null : info.RemedyProperties.ProviderId.ToString()
            };

            var authResponse = RequestAuthenticationResponse(originalContract, authorizationHeader, UriEnterPassword);
            return authResponse.ClaimsToken;
        }

        public string SignVpnCertificate(ClaimsToken claimsToken, string publicKey)
        {
            Log.Debug($"[SignVpnCertificate: claimsToken '{claimsToken}', publicKey '{publicKey}']");

            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            var publicKeyContract = new PublicKeyContract { PublicKey = publicKey };
            var certificateContract = Request<CertificateContract, PublicKeyContract>(
                HttpMethods.POST + ":" + UriSignCertificate,
                publicKeyContract,
                authorizationHeader);
            return certificateContract.Certificate;
        }

        public string GetCaCertificate()
        {
            Log.Debug("[GetCaCertificate]");
            // Needs neither a claims token nor headers, so it works on a fresh fetcher; the
            // temporary fetchers in ControllerCoreApi.GetCaCertificate depend on this.
            var certificateContract = Request<CertificateContract, object>(
                HttpMethods.GET + ":" + UriCaCertificate,
                null);
            return certificateContract.Certificate;
        }

        public string GetNextCaCertificate(ClaimsToken claimsToken)
        {
            Log.Debug("[GetNextCaCertificate]");
            var authorizationHeader = CreateAuthorizationHeader(claimsToken);
            var certificateContract = Request<CertificateContract, object>(
                HttpMethods.GET + ":" + UriNextCaCertificate,
                null,
                authorizationHeader);
            return certificateContract.Certificate;
        }

        public List<IdentityProvider> GetProviderNames()
        {
            Log.Debug("[GetProviderNames]");

            // An empty header array is passed, so the listing request carries no authorization.
            var providerContract = Request<ProviderNamesContract, object>(
                HttpMethods.GET + ":" + UriProviderNames, null, new object[0]);

            var providerList = new List<IdentityProvider>();

            // A null reply yields an empty list, and providers for which
            // CreateDefaultProviderFromType returns null are dropped.
            if (providerContract != null)
            {
                providerList.AddRange(providerContract.Data.Select(provider =>
                    IdentityProvider.CreateDefaultProviderFromType(provider.Name,
                        provider.DisplayName,
                        provider.Type,
                        provider.RedirectUrl)).Where(defaultProvider => defaultProvider != null));
            }

            return providerList;
        }

        public IdentityProvider GetProviderByName(string name)
        {
            try
            {
                // The name is escaped with Uri.EscapeDataString so it stays a single path segment;
                // for example, "a b/c" becomes "a%20b%2Fc".
                var provider = Request<ProviderNameObject, object>(
                                    HttpMethods.GET + ":" + UriProviderNames + Uri.EscapeDataString(name), null, new object[0]);
                if (provider == null)
                {
                    return null;
                }

                return IdentityProvider.CreateDefaultProviderFromType(provider.Name, provider.DisplayName, provider.Type, provider.RedirectUrl);
            }
            catch (HttpNotFoundException)
            {
                // A 404 reply is treated as no such provider and returns null, the same as an
                // empty reply.
                return null;
            }
        }

        public IdentityProvider GetProviderById(Guid id)
        {
            try
            {
                // Looks the provider up by the Guid's string form under the by-id path; escaping
                // leaves a Guid string unchanged.
                var provider = Request<ProviderNameObject, object>(
                                    HttpMethods.GET + ":" + UriProviderNamesId + Uri.EscapeDataString(id.ToString()), null, new object[0]);
                if (provider == null)
                {
                    return null;
                }

                return IdentityProvider.CreateDefaultProviderFromType(provider.Name, provider.DisplayName, provider.Type, provider.RedirectUrl);
            }
            catch (HttpNotFoundException)
            {
                return null;
            }
        }
        public List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload)
        {
            Log.Debug("[DownloadScripts]");

            var authorizationHeader = CreateAuthorizationHeader(claimsToken);

            // Each name becomes its own name= query parameter, URL-encoded by
            // WebUtility.UrlEncode; for example, ["a b", "c"] gives "?name=a+b&name=c", and an
            // empty list leaves a bare "?name=". Only the Data list of the reply is returned.
            var url = HttpMethods.GET + ":" + UriDeviceScriptsDownload + "?name=" +
                      string.Join("&name=",
                      scriptsToDownload.Select(WebUtility.UrlEncode));

            var response = Request<DeviceScriptFilesContract, object>(url, null, authorizationHeader);

            return response.Data;
        }
    }

    internal static class OtpSeedContractExtension
    {
        internal static IOtpSeed ToSeed(this OtpInitializationResponseContract otpInitializationResponseContract)
        {
            // Matches the reply's Type string exactly and case-sensitively, and builds the seed
            // type holding the fields that kind of OTP uses.
            switch (otpInitializationResponseContract.Type)
            {
                case "Secret":
                    Log.Info("New OTP Secret is received.");
                    return new SecretOtp(
                        otpInitializationResponseContract.Secret,
                        otpInitializationResponseContract.Barcode,
                        otpInitializationResponseContract.OtpAuthUrl);
                case "RadiusChallenge":
                    Log.Info("Radius Challenge received. Message: "+otpInitializationResponseContract.ResponseMessage);
                    return new RadiusChallenge(
                        otpInitializationResponseContract.ResponseMessage,
                        otpInitializationResponseContract.State,
                        otpInitializationResponseContract.Timeout);
                case "Push":
                    Log.Info("Push OTP received.");
                    return new PushOtp(otpInitializationResponseContract.SendPassword, otpInitializationResponseContract.Timeout);
                case "Fido2":
                    Log.Info("FIDO2 OTP received.");
                    return new FIDO2Otp(
                        otpInitializationResponseContract.Challenge,
                        otpInitializationResponseContract.IsRegistrationFlow);

            }

            // Any other Type, including null, falls through to NoSeed, and the log treats this as
            // the user's seed already existing.
            Log.Info("OTP seed is already initialized for this user.");
            return new NoSeed();
        }
    }
}
