/*
 * Base REST error body with an id and a message, extended by the controller and onboarding error
 * contracts.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    [DataContract]
    public class RestErrorContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
