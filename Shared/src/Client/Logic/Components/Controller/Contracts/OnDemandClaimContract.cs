/*
 * Asks the client to gather one claim: a command, the claim name it fills and string parameters
 * for the command.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OnDemandClaimContract
    {
        [DataMember(Name = "command")]
        public string Command { get; set; }

        [DataMember(Name = "claimName")]
        public string ClaimName { get; set; }

        [DataMember(Name = "parameters")]
        public IDictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Parameters are formatted through ToArrayString.
        /// </summary>
        public override string ToString() =>
            $"{nameof(Command)}: {Command}, {nameof(ClaimName)}: {ClaimName}, {nameof(Parameters)}: {Parameters.ToArrayString()}";
    }
}
