using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// Decides which device scripts must be downloaded and which are already present, saves
    /// downloaded ones and runs them.
    /// </summary>
    public interface IDeviceScriptHandler
    {
        /// <summary>
        /// Check scripts which scripts should be downloaded and which scripts already exist.
        /// </summary>
        Dictionary<string, string> CheckScripts(List<DeviceScriptChecksumContract> scriptChecksums, out Dictionary<string, string> scriptsAlreadyExist);

        /// <summary>
        /// Save scripts to device script folder which were not already downloaded.
        /// </summary>
        Task SaveScripts(Task<List<DeviceScriptFileContract>> downloadTask);

        /// <summary>
        /// Run scripts on the device.
        /// </summary>
        Task<string> RunDeviceScript(Task<string> scriptDownloadTask, string args, int timeout);


    }
}
