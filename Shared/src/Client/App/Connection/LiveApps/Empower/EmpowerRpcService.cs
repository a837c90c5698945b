/*
 * Exposes the Empower client's incoming JSON-RPC calls as public methods and hands each one to a
 * shared EmpowerIncomingContractLogic. Most methods follow one path: log the call, copy the
 * arguments into a contract object, wrap that contract in a matching ContractLogic class, and
 * return whatever ContractResponse produces for it. The logout, disconnect and quit methods return
 * nothing and call the shared logic directly, and on_error only writes a log line. The injected
 * logic object is the only state, so every call on one instance goes through the same handler.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    /// <summary>
    /// Methods for settings, login, logout, disconnect and quit carry AllowOnlyOnMainConnection;
    /// verifyUserApproval, the respond methods, the user-action and app methods, and on_error carry
    /// no such mark.
    /// </summary>
    public class EmpowerRpcService : IJsonRpcService
    {
        /// <summary>
        /// Handler that builds the response for every contract; it is set once in the constructor
        /// and never replaced, so a null value here makes every RPC method except on_error throw.
        /// </summary>
        private readonly EmpowerIncomingContractLogic _incomingContractLogic;

        public EmpowerRpcService(EmpowerIncomingContractLogic incomingContractLogic)
        {
            _incomingContractLogic = incomingContractLogic;
        }

        [AllowOnlyOnMainConnection]
        public object setDisplayName(string name)
        {
            Log.Debug($"setDisplayName with '{name}'");
            // The type argument names the contract type handed to the logic object, here
            // SetDisplayNameContract for both, and every ContractResponse call below keeps that
            // pairing.
            return _incomingContractLogic.ContractResponse<SetDisplayNameContract>(
                new SetDisplayNameContractLogic(new SetDisplayNameContract {Name = name}));
        }

        [AllowOnlyOnMainConnection]
        public object setProfile(string profile)
        {
            Log.Debug($"setProfile to '{profile}'");
            return _incomingContractLogic.ContractResponse<SetProfileContract>(
                new SetProfileContractLogic(new SetProfileContract {Profile = profile}));
        }

        [AllowOnlyOnMainConnection]
        public object removeProfile(string profile)
        {
            Log.Debug($"removeProfile '{profile}'");
            // Removal reuses SetProfileContract as its payload; only the logic class,
            // RemoveProfileContractLogic, tells this call apart from setProfile.
            return _incomingContractLogic.ContractResponse<SetProfileContract>(
                new RemoveProfileContractLogic(new SetProfileContract {Profile = profile}));
        }

        [AllowOnlyOnMainConnection]
        public object setAutoStart(bool autoStart)
        {
            Log.Debug($"SetAutoStart to '{autoStart}'");
            return _incomingContractLogic.ContractResponse<SetAutoStartContract>(
                new SetAutoStartContractLogic(new SetAutoStartContract {AutoStart = autoStart}));
        }

        [AllowOnlyOnMainConnection]
        public object setAutoSaml(bool autoSaml)
        {
            Log.Debug($"SetAutoSaml to '{autoSaml}'");
            return _incomingContractLogic.ContractResponse<SetAutoSamlContract>(
                new SetAutoSamlContractLogic(new SetAutoSamlContract {AutoSaml = autoSaml}));
        }

        /// <summary>
        /// No AllowOnlyOnMainConnection mark here, unlike the settings and login calls around it,
        /// and the contract is created with no fields set.
        /// </summary>
        public object verifyUserApproval()
        {
            Log.Debug("VerifyUserApproval");
            return _incomingContractLogic.ContractResponse<VerifyUserApprovalContract>(
                new VerifyUserApprovalContractLogic(new VerifyUserApprovalContract()));
        }

        [AllowOnlyOnMainConnection]
        public object setProvidedUrl(string url)
        {
            // Builds the same SetMimeUrlContractLogic as setMimeUrl below, so both calls take the
            // same path for a given URL.
            Log.Debug($"SetProvidedUrl with '{url}'");
            return _incomingContractLogic.ContractResponse<UrlContract>(
                new SetMimeUrlContractLogic(new UrlContract {Url = url}));
        }

        [AllowOnlyOnMainConnection]
        public object validateUrl(string url)
        {
            Log.Debug($"SetMimeUrl with '{url}'");
            return _incomingContractLogic.ContractResponse<UrlContract>(
                new ValidateUrlContractLogic(new UrlContract {Url = url}));
        }

        [AllowOnlyOnMainConnection]
        public object setMimeUrl(string url)
        {
            Log.Debug($"SetMimeUrl with '{url}'");
            return _incomingContractLogic.ContractResponse<UrlContract>(
                new SetMimeUrlContractLogic(new UrlContract {Url = url}));
        }

        [AllowOnlyOnMainConnection]
        public object setLocale(string locale)
        {
            Log.Debug($"setLocale to '{locale}'");
            return _incomingContractLogic.ContractResponse<SetLocaleContract>(new SetLocaleContractLogic(
                new SetLocaleContract {Locale = locale}));
        }

        [AllowOnlyOnMainConnection]
        public object loginCredentials(string username, string password, bool rememberMe, bool useStoredCredentials)
        {
            // Only the username is written to the log; the password and both flags go only into
            // the contract.
            Log.Debug($"LoginCredentials with username '{username}'");
            return _incomingContractLogic.ContractResponse<LoginCredentialsContract>(
                new LoginCredentialsContractLogic(
                    new LoginCredentialsContract
                    {
                        Username = username,
                        Password = password,
                        RememberMe = rememberMe,
                        UseStoredCredentials = useStoredCredentials
                    }));
        }

        [AllowOnlyOnMainConnection]
        public object loginSaml()
        {
            Log.Debug("LoginSaml");
            return _incomingContractLogic.ContractResponse<LoginSamlContract>(
                new LoginSamlContractLogic(new LoginSamlContract()));
        }

        [AllowOnlyOnMainConnection]
        public object loginCertificate(string thumbprint)
        {
            // The thumbprint is kept out of the log line, which records just the call name.
            Log.Debug("LoginCertificate");
            return _incomingContractLogic.ContractResponse<LoginCertificateContract>(new LoginCertificateContractLogic(
                new LoginCertificateContract {Thumbprint = thumbprint}));
        }

        [AllowOnlyOnMainConnection]
        public object loginMfaCode(string pin)
        {
            // The pin is kept out of the log line, as the thumbprint is in loginCertificate.
            Log.Debug("LoginMfaCode");
            return _incomingContractLogic.ContractResponse<LoginMfaCodeContract>(
                new LoginMfaCodeContractLogic(new LoginMfaCodeContract {Pin = pin}));
        }

        [AllowOnlyOnMainConnection]
        public object loginMfaFido2()
        {
            Log.Debug("LoginMfaFido2");
            // FIDO2 and push logins carry no arguments, so they pass an EmptyContract and the
            // logic class alone decides what happens.
            return _incomingContractLogic.ContractResponse<EmptyContract>(
                new LoginMfaFido2ContractLogic(new EmptyContract()));
        }

        [AllowOnlyOnMainConnection]
        public object loginMfaPush()
        {
            Log.Debug("LoginMfaPush");
            return _incomingContractLogic.ContractResponse<EmptyContract>(
                new LoginMfaPushContractLogic(new EmptyContract()));
        }

        [AllowOnlyOnMainConnection]
        public object cancelLogin()
        {
            Log.Debug("CancelLogin");
            return _incomingContractLogic.ContractResponse<EmptyContract>(
                new CancelLoginContractLogic(new EmptyContract()));
        }

        [AllowOnlyOnMainConnection]
        public void logout()
        {
            Log.Debug("Logout");
            // Same shared Logout call as quit, differing only in the flag: false here, true in
            // quit.
            _incomingContractLogic.Logout(false);
        }

        [AllowOnlyOnMainConnection]
        public void disconnect()
        {
            Log.Debug("Disconnect");
            // Takes no argument and returns nothing to the caller, so any outcome is not reported
            // back through this method.
            _incomingContractLogic.Disconnect();
        }

        [AllowOnlyOnMainConnection]
        public void quit()
        {
            Log.Info("Quit request received from UI.");
            // Logged at Info rather than Debug like the other calls, then passes true to the
            // Logout that logout calls with false.
            _incomingContractLogic.Logout(true);
        }

        /// <summary>
        /// From here on the respond methods identify the item being answered by its id string and
        /// carry no AllowOnlyOnMainConnection mark.
        /// </summary>
        public object respondMotd(string id)
        {
            Log.Debug($"respondMotd with id: {id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondMotdContractLogic(new RespondGenericContract {Id = id}));
        }

        public object respondUnsupportedShortcut(string id)
        {
            Log.Debug($"respondUnsupportedShortcut with id: {id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondUnsupportedShortcutContractLogic(new RespondGenericContract {Id = id}));
        }

        public object activateUserAction(string id)
        {
            Log.Debug($"activateUserAction with id: {id}");
            // Activate and deactivate both wrap the id in UserActionContract; only the logic class
            // differs between them.
            return _incomingContractLogic.ContractResponse<UserActionContract>(
                new ActivateActionContractLogic(new UserActionContract {Id = id}));
        }

        public object deactivateUserAction(string id)
        {
            Log.Debug($"deactivateUserAction with id: {id}");
            return _incomingContractLogic.ContractResponse<UserActionContract>(
                new DeactivateActionContractLogic(new UserActionContract {Id = id}));
        }

        public object respondMessage(string id)
        {
            Log.Debug($"RespondMessage with id: {id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondMessageContractLogic(new RespondGenericContract {Id = id}));
        }

        public object respondReason(string id, string reason)
        {
            // Both id and reason are logged as given, unlike the calls that carry a password or
            // pin.
            Log.Debug($"RespondReason with id:{id} and reason: {reason}");
            return _incomingContractLogic.ContractResponse<RespondReasonContract>(new RespondReasonContractLogic(
                new RespondReasonContract {Id = id, Reason = reason}));
        }

        public object respondRenewCredentials(string id, string password)
        {
            // The password goes into the contract but not into the log line; respondEnterPassword
            // below does the same.
            Log.Debug($"RespondRenewCredentials with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondCredentialsContract>(
                new RespondRenewCredentialsContractLogic(
                    new RespondCredentialsContract {Id = id, Password = password}));
        }

        public object respondRenewCertificate(string id)
        {
            Log.Debug($"RespondRenewCertificate with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondRenewCertificateContractLogic(new RespondGenericContract {Id = id}));
        }

        public object respondRenewSaml(string id)
        {
            Log.Debug($"RespondRenewCredentials with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondRenewSamlContractLogic(new RespondGenericContract {Id = id}));
        }

        public object respondMfaCode(string id, string pin)
        {
            Log.Debug($"RespondMfaCode with id:{id}");
            // The pin goes only into the contract; the log line records the id alone.
            return _incomingContractLogic.ContractResponse<RespondMfaContract>(
                new RespondMfaContractLogic(new RespondMfaContract {Id = id, Pin = pin}));
        }

        public object respondMfaFido2(string id)
        {
            Log.Debug($"RespondMfaFido2 with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondMfaFido2ContractLogic(new RespondGenericContract {Id = id}));
        }

        public object respondMfaPush(string id)
        {
            Log.Debug($"RespondMfaPush with id:{id}");
            // The push reply wraps its id in UserActionContract, while respondMfaFido2 above wraps
            // its id in RespondGenericContract.
            return _incomingContractLogic.ContractResponse<UserActionContract>(
                new RespondMfaPushContractLogic(new UserActionContract {Id = id}));
        }

        public object respondEnterPassword(string id, string password)
        {
            Log.Debug($"respondEnterPassword with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondCredentialsContract>(
                new RespondEnterPasswordContractLogic(new RespondCredentialsContract {Id = id, Password = password}));
        }

        public object respondEnterPasswordCertificate(string id)
        {
            Log.Debug($"respondEnterPasswordCertificate with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondEnterPasswordCertificateContractLogic(new RespondGenericContract {Id = id}));
        }

        public object respondEnterPasswordSaml(string id)
        {
            Log.Debug($"respondEnterPassword with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondEnterPasswordSamlContractLogic(new RespondGenericContract {Id = id}));
        }

        public object respondClientUpdate(string id)
        {
            Log.Debug($"respondClientUpdate with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(
                new RespondClientUpdateContractLogic(new RespondGenericContract {Id = id}));
        }

        public object appTriggered(string id)
        {
            Log.Debug($"appTriggered with id:{id}");
            // The app id travels inside AppTriggeredContract to AppTriggeredContractLogic.
            return _incomingContractLogic.ContractResponse<AppTriggeredContract>(
                new AppTriggeredContractLogic(new AppTriggeredContract {Id = id}));
        }

        public object appCanceled(string id)
        {
            Log.Debug($"respondAppCanceled with id: {id}");
            // Here the id appears only in the log line; the AppCanceledContract is created with no
            // fields set.
            return _incomingContractLogic.ContractResponse<AppCanceledContract>(
                new AppCanceledContractLogic(new AppCanceledContract()));
        }


        /// <summary>
        /// Only logs the code and message at Error level; nothing reaches the contract logic and no
        /// value is returned.
        /// </summary>
        public void on_error(long code, string message)
        {
            Log.Error($"Error received with code '{code}' and message '{message}'");
        }
    }
}
