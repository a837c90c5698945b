/*
 * Data contract for an app's launch URL and colour code.
 */
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppDataContract
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }
        
        /// <summary>
        /// An int, so it can never be null; the parser passes it through unchanged.
        /// </summary>
        [DataMember(Name = "colorCode")]
        public int ColorCode { get; set; }
    }
}
