/*
 * Wraps a list of device script files under the wire name "data".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;


namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [CollectionDataContract]
    public class DeviceScriptFilesContract
    {
        [DataMember(Name = "data")]
        public List<DeviceScriptFileContract> Data { get; set; }

        /// <summary>
        /// Each file is formatted through ToArrayString, which uses each file's own ToString, so
        /// the file contents are left out.
        /// </summary>
        public override string ToString() =>
            $"{nameof(Data)}: {Data.ToArrayString()}";

    }
}
