/*
 * Data-contract body of a configure request; every property is optional, and ConfigureParser skips
 * any that is null or empty.
 */
using System.Runtime.Serialization;

namespace Shared.Service.Configurator.Contracts
{
    [DataContract]
    public class ConfigurationContract
    {
        [DataMember(Name = "username")]
        public string Username { get; set; }
        [DataMember(Name = "password")]
        public string Password { get; set; }
        [DataMember(Name = "controllerurl")]
        public string ControllerUrl { get; set; }
        /// <summary>
        /// The wire name authenticationCertificateName fills AuthenticationCertificatePath, which
        /// ConfigureParser reads as a file path.
        /// </summary>
        [DataMember(Name = "authenticationCertificateName")]
        public string AuthenticationCertificatePath { get; set; }
        [DataMember(Name = "authenticationCertificatePassword")]
        public string AuthenticationCertificatePassword { get; set; }
        [DataMember(Name = "localComputerCertificateName")]
        public string LocalComputerCertificateName { get; set; }
    }
}
