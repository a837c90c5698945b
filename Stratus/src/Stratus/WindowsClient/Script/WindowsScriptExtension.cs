/*
 * Base for the Windows script handlers. It passes the file extension to the base class and, after
 * each process start, reverts WOW64 file-system redirection using the stored value.
 */
using System;
using System.Runtime.InteropServices;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Debug;
using Windows.Shared.Utils;

namespace Stratus.WindowsClient.Script
{
    public abstract class WindowsScriptExtension : ScriptExtensionHandler
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        /// <summary>
        /// Value handed to Wow64RevertWow64FsRedirection; reset to zero after each revert.
        /// </summary>
        private IntPtr _wow64RedirectionPtr = IntPtr.Zero;
        private readonly object _lock = new object();

        protected WindowsScriptExtension(string extension) : base(extension)
        {
        }

        public override void AfterProcessStart()
        {
            // The lock keeps the revert and the reset together, so two threads cannot revert with
            // the same stored value.
            lock (_lock)
            {
                Wow64RevertWow64FsRedirection(_wow64RedirectionPtr);
                _wow64RedirectionPtr = IntPtr.Zero;
            }
        }
    }
}
