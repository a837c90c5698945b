/*
 * Top-level data contract mapping app ids to app entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppsContract
    {
        /// <summary>
        /// Each key becomes the ClientApp id during parsing.
        /// </summary>
        [DataMember(Name = "apps")]
        public Dictionary<string, AppContract> Apps { get; set; }
    }
}
