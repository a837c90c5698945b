using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Shared.Client.DeviceClaims.Implementations
{
    using Base.Types;
    using Interfaces;

    public class DefaultOnDemandClaimProvider : IOnDemandClaimProvider
    {
        private static string ResolveEnvironmentVariable(Match match)
        {
            return Environment.ExpandEnvironmentVariables(match.Value);
        }

        private string ResolvePath(string path)
        {
            if (path.StartsWith("~/", StringComparison.CurrentCultureIgnoreCase) && path.Length >= 1)
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1);
            }

            var regex = new Regex("(%[a-zA-Z0-9_ ]+%)");
            return regex.Replace(path, ResolveEnvironmentVariable);
        }

        private FileInfo ResolvedFileInfo(string filePath)
        {
            return new FileInfo(ResolvePath(filePath));
        }

        public long FileSize(string filePath)
        {
            var file = ResolvedFileInfo(filePath);
            return file.Exists ? file.Length : -1;
        }

        public bool FileExists(string filePath)
        {
            return ResolvedFileInfo(filePath).Exists;
        }

        public DateTime FileCreated(string filePath)
        {
            return ResolvedFileInfo(filePath).CreationTimeUtc;
        }

        public DateTime FileUpdated(string filePath)
        {
            return ResolvedFileInfo(filePath).LastWriteTimeUtc;
        }

        public string FileVersion(string filePath)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(ResolvePath(filePath));
            return
                new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart,
                    versionInfo.FilePrivatePart)
                    .ToString();
        }

        public string FileSHA512(string filePath)
        {
            if (!FileExists(filePath))
            {
                return null;
            }

            using (var shaManaged = new SHA512Managed())
            using (var file = File.OpenRead(ResolvePath(filePath)))
            {
                var hash = shaManaged.ComputeHash(file);
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        public virtual bool ProcessRunning(string processName)
        {
            return ProcessList().Contains(processName);
        }

        public virtual ComparableList ProcessList()
        {
            return new ComparableList(Process.GetProcesses()
                .Select(p =>
                {
                    try
                    {
                        return p.ProcessName;
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(p => p != null)
                .ToList());
        }

        public virtual bool ServiceRunning(string serviceName)
        {
            return false;
        }

        public virtual ComparableList ServiceList()
        {
            return new ComparableList(new System.Collections.Generic.List<string>());
        }

        public virtual bool RegExists(string path)
        {
            return false;
        }

        public virtual string RegQuery(string path)
        {
            return null;
        }
    }
}
