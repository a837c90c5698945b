/*
 * Answers point queries about the local machine by path or name: file size, existence, timestamps,
 * version and digest, running processes and services, and registry keys, each returned as a plain
 * value or a ComparableList.
 */
using System;
using Shared.Base.Types;

namespace Shared.Client.DeviceClaims.Interfaces
{
    public interface IOnDemandClaimProvider
    {
        long FileSize(string filePath);
        bool FileExists(string filePath);
        DateTime FileCreated(string filePath);
        DateTime FileUpdated(string filePath);
        string FileVersion(string filePath);
        string FileSHA512(string filePath);

        bool ProcessRunning(string processName);
        
        ComparableList ProcessList();

        bool ServiceRunning(string serviceName);
        
        ComparableList ServiceList();

        bool RegExists(string path);
        string RegQuery(string path);
    }
}
