/*
 * Names one device script and gives its file name with two checksum strings.
 * AuthenticationResponseContract carries a list of these.
 */
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class DeviceScriptChecksumContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "filename")]
        public string Filename { get; set; }
        [DataMember(Name = "checksum")]
        public string Checksum { get; set; }
        /// <summary>
        /// Checksum and ChecksumSha256 are independent strings, and ToString writes both.
        /// </summary>
        [DataMember(Name = "checksumSha256")]
        public string ChecksumSha256 { get; set; }

        public override string ToString() =>
        $"{nameof(Name)}: {Name}, {nameof(Filename)}: {Filename}, " +
        $"{nameof(Checksum)}: {Checksum}, {nameof(ChecksumSha256)}: {ChecksumSha256}";
    }
}
