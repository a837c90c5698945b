namespace Shared.Client.DeviceClaims.Implementations
{
    using App.Interfaces;
    using Debug;
    using Extensions;
    using Logic.Components.Controller.Contracts;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Interfaces;
    using Utility;

    public class DeviceScriptHandler : IDeviceScriptHandler
    {
        private readonly ISettingsManager _settingsManager;
        private readonly Dictionary<string, ScriptExtensionHandler> _extensionHandlers;

        public DeviceScriptHandler(ISettingsManager settingsManager, List<ScriptExtensionHandler> extensionHandlers = null)
        {
            _settingsManager = settingsManager;
            _extensionHandlers = new Dictionary<string, ScriptExtensionHandler>();
            foreach (var extensionHandler in extensionHandlers ?? new List<ScriptExtensionHandler>())
            {
                _extensionHandlers.Add(extensionHandler.Extension, extensionHandler);
            }
        }

        public Dictionary<string, string> CheckScripts(
            List<DeviceScriptChecksumContract> scriptChecksums,
            out Dictionary<string, string> scriptsAlreadyExist)
        {
            var scriptsToDownload = new Dictionary<string, string>();
            scriptsAlreadyExist = new Dictionary<string, string>();
            foreach (var deviceScriptChecksum in scriptChecksums)
            {
                if (!TryGetScriptFilePath(deviceScriptChecksum.Filename, out var scriptFileName))
                {
                    Log.Warn("Device script '" + deviceScriptChecksum.Name + "' has an invalid file name.");
                    continue;
                }

                if (File.Exists(scriptFileName))
                {
                    var scriptChecksum = !string.IsNullOrEmpty(deviceScriptChecksum.ChecksumSha256)
                        ? deviceScriptChecksum.ChecksumSha256
                        : deviceScriptChecksum.Checksum;
                    var algorithm = string.IsNullOrEmpty(deviceScriptChecksum.ChecksumSha256)
                        ? (System.Security.Cryptography.HashAlgorithm)System.Security.Cryptography.MD5.Create()
                        : System.Security.Cryptography.SHA256.Create();
                    if (CalculateHashAndCompare(scriptFileName, algorithm, scriptChecksum))
                    {
                        scriptsAlreadyExist.Add(deviceScriptChecksum.Name, scriptFileName);
                        continue;
                    }
                }

                scriptsToDownload.Add(deviceScriptChecksum.Name, scriptFileName);
            }

            return scriptsToDownload;
        }

        private bool TryGetScriptFilePath(string filename, out string filePath)
        {
            filePath = null;
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            var scriptsPath = _settingsManager.ScriptsPath;
            var combinedPath = Path.Combine(scriptsPath ?? string.Empty, filename);
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(scriptsPath) ? "." : scriptsPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(combinedPath);
            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                return false;
            }

            filePath = combinedPath;
            return true;
        }

        private static  bool CalculateHashAndCompare(string filePath, System.Security.Cryptography.HashAlgorithm algorithm, string scriptChecksum)
        {
            using (algorithm)
            using (var fileStream = File.OpenRead(filePath))
            {
                var scriptChecksumBytes = Enumerable.Range(0, scriptChecksum.Length)
                        .Where(x => x % 2 == 0)
                        .Select(x => Convert.ToByte(scriptChecksum.Substring(x, 2), 16))
                        .ToArray();

                return algorithm.ComputeHash(fileStream).SequenceEqual(scriptChecksumBytes);
            }
        }

        public Task SaveScripts(Task<List<DeviceScriptFileContract>> downloadTask)
        {
            return downloadTask.ContinueWith(task =>
            {
                try
                {
                    foreach (var deviceScriptFile in task.Result ?? new List<DeviceScriptFileContract>())
                    {
                        if (!TryGetScriptFilePath(deviceScriptFile.Filename, out var filePath))
                        {
                            Log.Warn("Device script '" + deviceScriptFile.Filename + "' has an invalid file name.");
                            continue;
                        }

                        Log.Info("Saving device script to '" + filePath + "'.");
                        var parentDirectory = Directory.GetParent(filePath);
                        if (!parentDirectory.Exists)
                        {
                            parentDirectory.Create();
                        }

                        File.WriteAllBytes(filePath, deviceScriptFile.File);
                        SetFilePermissions(filePath);
                    }
                }
                catch (IOException ioException)
                {
                    Log.Warn("Error during saving scripts. " + ioException.Message);
                    throw;
                }
                catch (SystemException systemException)
                {
                    Log.Warn("Error during saving scripts. " + systemException.Message);
                    throw;
                }
            });
        }

        protected virtual void SetFilePermissions(string filePath)
        {
        }
        
        public Task<string> RunDeviceScript(Task<string> scriptDownloadTask , string args, int timeout)
        {
            return scriptDownloadTask.ContinueWith(task =>
            {
                try
                {
                    var scriptFile = scriptDownloadTask.Result;
                    if (!File.Exists(scriptFile))
                    {
                        Log.Warn("Script file '" + scriptFile + "' doesn't exist.");
                        return null;
                    }

                    var extension = Path.GetExtension(scriptFile)?.ToLower();
                    var extensionHandler = (ScriptExtensionHandler)null;

                    ProcessStartInfo processInfo = null;
                    if (extension != null && _extensionHandlers.ContainsKey(extension))
                    {
                        extensionHandler = _extensionHandlers[extension];
                        processInfo = extensionHandler.CreateProcessInfo(scriptFile, args);
                    }

                    return ProcessExecution.RunProcessAndGetOutput(scriptFile, args, processInfo, timeout, () => extensionHandler?.BeforeProcessStart(), () => extensionHandler?.AfterProcessStart());
                }
                catch (AggregateException ex)
                {
                    Log.Warn("Script download failed. Reason: " + ex.InnerException?.Message);
                }
                catch (Exception ex)
                {
                    Log.Error("Unexpected error while running device script. " + ex);
                }

                return null;
            });
        }
    }
}
