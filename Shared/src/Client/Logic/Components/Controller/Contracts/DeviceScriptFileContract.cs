/*
 * Carries one device script by name and file name, together with its file content as raw bytes.
 */
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class DeviceScriptFileContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "filename")]
        public string Filename { get; set; }
        [DataMember(Name = "file")]
        public byte[] File { get; set; }

        /// <summary>
        /// Only Name and Filename are written, so the file bytes never reach the log line.
        /// </summary>
        public override string ToString() =>
         $"{nameof(Name)}: {Name}, {nameof(Filename)}: {Filename}";
        
    }
}
