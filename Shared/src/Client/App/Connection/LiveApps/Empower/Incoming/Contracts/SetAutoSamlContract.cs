/*
 * Payload carrying the autoSaml flag that is passed to the action center.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class SetAutoSamlContract
    {
        [DataMember(Name = "autoSaml")]
        public bool AutoSaml;
    }
}
