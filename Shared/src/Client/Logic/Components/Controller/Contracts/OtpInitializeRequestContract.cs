/*
 * Request body for OTP initialization, holding a provider id and the user's password.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OtpInitializeRequestContract
    {
        /// <summary>
        /// EmitDefaultValue = true keeps the userPassword key in the output even when it is null.
        /// </summary>
        [DataMember(Name = "userPassword", EmitDefaultValue = true)]
        public string UserPassword { get; set; }

        [DataMember(Name = "providerId")]
        public string ProviderId { get; set; }
    }
}
