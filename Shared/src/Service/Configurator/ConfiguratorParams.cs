/*
 * Copies a ConfigurationContract's fields into a plain struct for ConfigureParser, filling the
 * controller URL from the caller's current value when the contract has none.
 */
using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Configurator
{
    public struct ConfiguratorParams
    {
        public string ControllerUrl;
        public string Username;
        public string Password;
        public string AuthenticationCertificatePath;
        public string AuthenticationCertificatePassword;
        public string LocalComputerCertificateName;

        public static ConfiguratorParams ParseFromContract(ConfigurationContract contract, string currentControllerUrl)
        {
            // The ?? falls back only on null, so an empty-string controllerurl stays empty and
            // ConfigureParser skips its URL step; the fallback value may itself be null.
            var parsedConfigurationUrl = contract.ControllerUrl ?? currentControllerUrl;

            return new ConfiguratorParams
            {
                ControllerUrl = parsedConfigurationUrl,
                Password = contract.Password,
                Username = contract.Username,
                AuthenticationCertificatePath = contract.AuthenticationCertificatePath,
                AuthenticationCertificatePassword = contract.AuthenticationCertificatePassword,
                LocalComputerCertificateName = contract.LocalComputerCertificateName
            };
        }
    }
}
