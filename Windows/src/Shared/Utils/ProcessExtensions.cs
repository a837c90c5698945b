using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Shared.Debug;

namespace Windows.Shared.Utils
{
    /// <summary>
    /// Starts a program in the session of the user at the console, from a service, with that
    /// user's token and environment.
    /// </summary>
    public static class ProcessExtensions
    {
        private const int CreateUnicodeEnvironment = 0x00000400;
        private const int CreateNoWindow = 0x08000000;
        private const int CreateNewConsole = 0x00000010;
        private const int StartfUseShowWindow = 0x00000001;
        private const short SwShow = 5;
        private const short SwHide = 0;
        private const int TokenPrimary = 1;
        private const int SecurityImpersonation = 2;
        private const int MaximumAllowed = 0x02000000;
        private const uint Infinite = 0xFFFFFFFF;

        [StructLayout(LayoutKind.Sequential)]
        public struct ProcessInformation
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, int desiredAccess, IntPtr tokenAttributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, int creationFlags, IntPtr environment, string currentDirectory,
            ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool TerminateProcess(IntPtr process, uint exitCode);

        /// <summary>
        /// Null when there is no user at the console or the program does not start.
        /// </summary>
        public static ProcessInformation? StartProcessAsCurrentUser(this string appPath, string cmdLine = null, string workDir = null, bool visible = true)
        {
            var userToken = IntPtr.Zero;
            var environment = IntPtr.Zero;
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out var sessionToken))
                {
                    Log.Warn($"No user token for the console session (error {Marshal.GetLastWin32Error()}).");
                    return null;
                }
                var duplicated = DuplicateTokenEx(sessionToken, MaximumAllowed, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out userToken);
                CloseHandle(sessionToken);
                if (!duplicated || !CreateEnvironmentBlock(out environment, userToken, false))
                {
                    Log.Warn($"Could not prepare the user's token and environment (error {Marshal.GetLastWin32Error()}).");
                    return null;
                }

                var startupInfo = new StartupInfo
                {
                    cb = Marshal.SizeOf(typeof(StartupInfo)),
                    lpDesktop = "winsta0\\default",
                    dwFlags = StartfUseShowWindow,
                    wShowWindow = visible ? SwShow : SwHide
                };
                var commandLine = "\"" + appPath + "\"" + (string.IsNullOrEmpty(cmdLine) ? "" : " " + cmdLine);
                var flags = CreateUnicodeEnvironment | (visible ? CreateNewConsole : CreateNoWindow);
                if (!CreateProcessAsUser(userToken, appPath, commandLine, IntPtr.Zero, IntPtr.Zero, false, flags, environment, workDir,
                        ref startupInfo, out var processInformation))
                {
                    Log.Warn($"Could not start '{appPath}' as the user (error {Marshal.GetLastWin32Error()}).");
                    return null;
                }
                CloseHandle(processInformation.hThread);
                return processInformation;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }
                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }
        }

        public static void WaitForProcess(ProcessInformation? process, int timeoutMs)
        {
            if (process != null)
            {
                WaitForSingleObject(process.Value.hProcess, timeoutMs < 0 ? Infinite : (uint)timeoutMs);
            }
        }

        public static void TerminateProcess(this ProcessInformation? process)
        {
            if (process != null)
            {
                TerminateProcess(process.Value.hProcess, 1);
                CloseHandle(process.Value.hProcess);
            }
        }

        public static Process GetProcess(this ProcessInformation? process)
        {
            return process == null ? null : Process.GetProcessById(process.Value.dwProcessId);
        }
    }
}
