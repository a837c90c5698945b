using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Shared.Debug;

namespace Windows.Shared.UserSessionInfo
{
    /// <summary>
    /// The users of the Windows sessions the service has been told of, by session id.
    /// </summary>
    public static class Session
    {
        private const int WTSUserName = 5;
        private const int WTSDomainName = 7;
        private static readonly IntPtr CurrentServer = IntPtr.Zero;
        private static readonly ConcurrentDictionary<int, WindowsUser> Users = new ConcurrentDictionary<int, WindowsUser>();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr server, int sessionId, int infoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        public static WindowsUser Get(int sessionId)
        {
            return Users.TryGetValue(sessionId, out var user) ? user : null;
        }

        /// <summary>
        /// Looks the session's user up and keeps it; null when the session has no user.
        /// </summary>
        public static WindowsUser Add(int sessionId)
        {
            var name = QuerySessionText(sessionId, WTSUserName);
            if (string.IsNullOrEmpty(name))
            {
                Log.Warn($"Session '{sessionId}' has no user.");
                return null;
            }
            var user = new WindowsUser(name, QuerySessionText(sessionId, WTSDomainName));
            Users[sessionId] = user;
            return user;
        }

        public static void Remove(int sessionId)
        {
            Users.TryRemove(sessionId, out _);
        }

        private static string QuerySessionText(int sessionId, int infoClass)
        {
            if (!WTSQuerySessionInformation(CurrentServer, sessionId, infoClass, out var buffer, out _))
            {
                Log.Warn($"Session '{sessionId}' information {infoClass} not available (error {Marshal.GetLastWin32Error()}).");
                return null;
            }
            try
            {
                return Marshal.PtrToStringAnsi(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }
    }
}
