using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveAppCreation
{
    /// <summary> Ready message params sent by the UI </summary>
    [DataContract]
    public class ReadyParams
    {
        /// <summary>
        /// Maps the JSON key autoLogin.
        /// </summary>
        [DataMember(Name = "autoLogin")]
        public bool AutoLogin;
    }
}
