/*
 * A password-expiry warning body. The expiry stays the string received and is not parsed into a
 * date; ToString joins both fields.
 */
using System.Runtime.Serialization;
using Functions = Shared.Extensions.EnumerableExtensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class PasswordWarningContract
    {
        [DataMember(Name = "expires")]
        public string Expires { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return "Expires: " + Expires + ", Message: " + Message;
        }
    }
}
