/*
 * Applies a configure request to stored settings through IConfiguratorManager, reads those
 * settings back as per-setting reports, and clears them. ParseConfigureParams turns the contract
 * into ConfiguratorParams and runs one parse step per setting. A step returns null when its input
 * is absent, and those nulls are removed, so the caller sees results only for settings it sent.
 * Reports come from the selected profile in _setup (controller URL, identity provider) and from
 * the manager (credentials, authentication certificate). The Identifier constants become the type
 * field of each report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Profile;
using Shared.Client.Url;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Configurator
{
    public class ConfigureParser
    {
        private readonly IConfiguratorManager _configuratorManager;
        private readonly Setup _setup;

        public const string ControllerUrlIdentifier = "controllerurl";
        public const string ProviderIdentifier = "identityprovider";
        public const string CredentialsIdentifier = "credentials";
        public const string AuthenticationCertificateIdentifier = "authenticationcertificatepath";

        public ConfigureParser(IConfiguratorManager configuratorManager, Setup setup)
        {
            _configuratorManager = configuratorManager;
            _setup = setup;
        }

        public List<ParseResultContract> ParseConfigureParams(ConfigurationContract configurationContract)
        {
            // When the contract has no controller URL, the selected profile's URL is passed
            // instead, so the controller URL step still runs, removing profiles and storing that
            // URL again; with no selected profile it is null and the step is skipped.
            var parameters = ConfiguratorParams.ParseFromContract(configurationContract, _setup.SelectedProfile?.ControllerUrl?.Url.ToString());

            // Initializer elements run in order, so ParseControllerUrl must come before
            // IdentityProviderName, which reads the name it sets through the out variable. Both
            // certificate steps can run, and the later local-computer step then replaces the
            // preferred name and store flag set by the file step.
            var results = new List<ParseResultContract>
            {
                ParseCredentials(parameters.Username, parameters.Password),
                ParseControllerUrl(parameters.ControllerUrl, out var identityProviderName),
                IdentityProviderName(identityProviderName),
                ParseAuthenticationCertificate(parameters.AuthenticationCertificatePath, parameters.AuthenticationCertificatePassword),
                ParseLocalComputerCertificate(parameters.LocalComputerCertificateName)
            };

            // Example: a contract with only username and password, and no selected profile, yields
            // one result, because the other four steps return null.
            results.RemoveAll(contract => contract == null);
            return results;
        }

        public GenericContract RemoveConfig()
        {
            // The host is read before any removal call, so RemoveCaCert receives the host of the
            // profile selected when the call began, or null if there was none.
            var activeHost = _setup.SelectedProfile?.ControllerUrl?.Url.Host;
            _configuratorManager.RemoveProfiles();
            _configuratorManager.RemoveProvider();
            _configuratorManager.RemoveControllerUrl();
            _configuratorManager.RemoveCaCert(activeHost);
            _configuratorManager.RemoveCredentials();
            _configuratorManager.RemoveAuthenticationCertificateName();
            // Success is always true here; an exception from the manager propagates instead.
            return new GenericContract {Success = true};
        }

        public StoredConfigurationContract GetConfig(bool ignoreAuthenticationParameters)
        {
            var configResponses = new List<ConfigurationInformationContract>
            {
                GetControllerUrlResponse(),
                GetProviderResponse()
            };

            // Credential and certificate reports come after the controller URL and provider
            // reports, and only when authentication parameters are not ignored.
            if (!ignoreAuthenticationParameters)
            {
                configResponses.Add(GetCredentialsResponse());
                configResponses.Add(GetAuthenticationCertificateResponse());
            }

            return new StoredConfigurationContract {Configs = configResponses};
        }

        public ConfigurationInformationContract GetControllerUrlResponse()
        {
            var response = new ConfigurationInformationContract
            {
                Identifier = ControllerUrlIdentifier,
                Configured = false,
                Response = "Controller URL is not configured"
            };

            // A missing profile or controller URL leaves the host null, and the not-configured
            // response is returned.
            var host = _setup.SelectedProfile?.ControllerUrl?.Url.Host;
            if (string.IsNullOrEmpty(host))
            {
                return response;
            }

            response.Configured = true;
            response.Response = $"Controller URL is set to '{host}'";
            response.Value = host;
            return response;
        }

        public ConfigurationInformationContract GetProviderResponse()
        {
            var response = new ConfigurationInformationContract
            {
                Identifier = ProviderIdentifier,
                Configured = false,
                Response = "Identity provider is not configured"
            };

            // Read from the selected profile, not from the manager; a null profile or provider
            // means not configured.
            var identityProviderName = _setup.SelectedProfile?.IdentityProvider?.Name;
            if (string.IsNullOrEmpty(identityProviderName))
            {
                return response;
            }

            response.Configured = true;
            response.Response = $"Identity provider is set to '{identityProviderName}'";
            response.Value = identityProviderName;
            return response;
        }

        private ConfigurationInformationContract GetCredentialsResponse()
        {
            var response = new ConfigurationInformationContract
            {
                Identifier = CredentialsIdentifier,
                Configured = false
            };

            var credentials = _configuratorManager.GetCredentials();
            // Null credentials, or both parts empty, count as not configured.
            if (credentials == null || (string.IsNullOrEmpty(credentials.Username) && string.IsNullOrEmpty(credentials.Password)))
            {
                response.Response = "Neither username nor password is configured";
                return response;
            }

            // Only a username and a password together make the credentials configured; the
            // password itself is never put in the response.
            if (!string.IsNullOrEmpty(credentials.Username) && !string.IsNullOrEmpty(credentials.Password))
            {
                response.Configured = true;
                response.Response = $"Username is set to '{credentials.Username}' and password exists";
                return response;
            }

            // A username alone is named in the response but stays not configured.
            if (!string.IsNullOrEmpty(credentials.Username) && string.IsNullOrEmpty(credentials.Password))
            {
                response.Response = $"Username is set to '{credentials.Username}' but no password exists";
                return response;
            }

            // A password without a username matches none of the branches above and arrives here
            // with Configured false and the contract's default empty Response.
            return response;
        }

        private ConfigurationInformationContract GetAuthenticationCertificateResponse()
        {
            var response = new ConfigurationInformationContract
            {
                Identifier = AuthenticationCertificateIdentifier,
                Configured = false,
                Response = "Authentication certificate is not configured"
            };

            var authenticationCertificateName = _configuratorManager.PreferredAuthenticationCertificateName;
            // A preferred name and a certificate from GetAuthenticationCert are both required
            // before the certificate is reported as configured.
            if (string.IsNullOrEmpty(authenticationCertificateName) || _configuratorManager.GetAuthenticationCert() == null)
            {
                return response;
            }

            response.Configured = true;
            response.Value = authenticationCertificateName;
            response.Response = $"Authentication certificate with name '{authenticationCertificateName}' is configured";
            return response;
        }

        private ParseResultContract ParseCredentials(string username, string password)
        {
            var usernameMissing = string.IsNullOrEmpty(username);
            var passwordMissing = string.IsNullOrEmpty(password);

            // Returning null drops this step from the results, so a request that sends no
            // credentials gets no credentials entry.
            if (usernameMissing && passwordMissing)
            {
                Log.Debug("Username and password missing");
                return null;
            }

            // One part alone is rejected and nothing is stored; for example, a username with an
            // empty password gives Success false.
            if (usernameMissing || passwordMissing)
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = "Both username and password parameter are required to set credentials"

                };
            }

            var credentials = new Credentials(username, password);
            _configuratorManager.StoreCredentials(credentials);
            return new ParseResultContract {Success = true, Response = $"Credentials for username '{username}' set"};
        }

        private ParseResultContract ParseControllerUrl(string controllerUrl, out string identityProviderName)
        {
            // Set before any return, as an out parameter must be, so IdentityProviderName sees
            // null whenever the URL is missing or validation fails.
            identityProviderName = null;
            if (string.IsNullOrEmpty(controllerUrl))
            {
                Log.Debug("Controller URL missing");
                return null;
            }

            try
            {
                // ValidateControllerUrl signals invalid input by throwing UrlException, caught
                // below; nothing is removed or stored in that case.
                var uri = UrlFormatter.ValidateControllerUrl(controllerUrl, out var urlConfig);

                // Existing profiles are removed only after validation succeeds, and the new
                // controller URL is stored after that.
                _configuratorManager.RemoveProfiles();
                identityProviderName = urlConfig.IdentityProviderName;
                _configuratorManager.ControllerUrl = new Uri(controllerUrl);

                return new ParseResultContract
                {
                    Success = true,
                    Response = $"Controller URL is set to '{uri.Host}'"
                };
            }
            catch (UrlException e)
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = e.Message
                };
            }
        }

        private ParseResultContract IdentityProviderName(string identityProviderName)
        {
            // This step stores nothing; it only reports the name produced by validating the
            // controller URL.
            if (string.IsNullOrEmpty(identityProviderName))
            {
                Log.Debug("Identity Provider Name missing");
                return null;
            }

            return new ParseResultContract
            {
                Success = true,
                Response = $"Identity Provider is set to '{identityProviderName}'"
            };
        }

        private ParseResultContract ParseAuthenticationCertificate(string authenticationCertificatePath, string authenticationCertificatePassword)
        {
            if (string.IsNullOrEmpty(authenticationCertificatePath))
            {
                Log.Debug("Authentication certificate path missing");
                return null;
            }

            // A missing file fails before the manager is called, so the stored certificate
            // settings stay unchanged.
            if (!File.Exists(authenticationCertificatePath))
            {
                return new ParseResultContract
                {
                    Success = false,
                    Response = $"Could not locate certificate for path '{authenticationCertificatePath}'"
                };
            }

            try
            {
                // StoreAuthenticationCert returns the name the certificate is stored under; that
                // name becomes the preferred one, and the local-computer-store flag is cleared.
                var certName = _configuratorManager.StoreAuthenticationCert(authenticationCertificatePath, authenticationCertificatePassword);
                _configuratorManager.PreferredAuthenticationCertificateName = certName;
                _configuratorManager.UseLocalComputerCertificateStore = false;
                return new ParseResultContract {Success = true, Response = $"Authentication certificate is set to '{certName}'"};
            }
            catch (CryptographicException e)
            {
                // A CryptographicException from storing becomes a failed result carrying its
                // message; other exceptions propagate.
                return new ParseResultContract {Success = false, Response = e.Message};
            }
        }

        private ParseResultContract ParseLocalComputerCertificate(string localComputerCertificateName)
        {
            if (string.IsNullOrEmpty(localComputerCertificateName))
            {
                Log.Debug("Local Machine certificate name is missing");
                return null;
            }

            var certs = _configuratorManager.GetLocalComputerCertificates();
            // Names are compared with ==, an exact, case-sensitive match.
            if (!certs.Exists(cert => cert.Name == localComputerCertificateName))
            {
                // The failure message lists every available certificate in brackets, using each
                // one's ToString, so the caller can correct the name.
                return new ParseResultContract
                {
                    Success = false,
                    Response =
                        $"Authentication certificate '{localComputerCertificateName}' could not be found in local computer certificate store. " +
                        $"Certificates available for authentication: {string.Join(", ", certs.Select(cert => $"[{cert}]"))}"
                };
            }

            // Sets the store flag the opposite way from ParseAuthenticationCertificate; whichever
            // of the two steps runs later leaves its flag and preferred name in place.
            _configuratorManager.UseLocalComputerCertificateStore = true;
            _configuratorManager.PreferredAuthenticationCertificateName = localComputerCertificateName;
            return new ParseResultContract
            {
                Success = true,
                Response = $"Authentication certificate is set to '{localComputerCertificateName}' in local computer certificate store"
            };
        }
    }
}
