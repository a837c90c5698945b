/*
 * Payload carrying the autoStart flag, JSON key "autoStart", which is passed to the action center.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class SetAutoStartContract
    {
        [DataMember(Name = "autoStart")]
        public bool AutoStart;
    }
}
