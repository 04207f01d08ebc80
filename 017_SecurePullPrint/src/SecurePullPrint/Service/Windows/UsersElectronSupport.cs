using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service;

namespace SecurePullPrint.Service.Windows
{
    /// <summary>
    /// Works in the users' Terminal Services sessions from the service: finds a user's session, runs code as the
    /// session's user, starts programs and the client app on the user's desktop, and passes messages to the client
    /// app (a running client receives a new start's arguments).
    /// </summary>
    public class UsersElectronSupport : IUsersElectronSupport
    {
        public const string ScoutUiExeName = "PrintScout.exe";

        /// <summary>Result of a message to one user: Status is true when a client app took it; Code is 0, a Win32
        /// error, -1 when the user has no session or -2 when no client app runs there.</summary>
        public class MessageResponse
        {
            public bool Status { get; set; }
            public int Code { get; set; }
        }

        public string GetScoutUiExePath()
        {
            var folder = ServiceLocator.Registry?.PrintScoutUiAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(folder, ScoutUiExeName);
        }

        /// <summary>Calls back for every session until the callback returns false.</summary>
        public void EnumerateSessions(Func<NativeInterop.WTS_SESSION_INFO, bool> onSession)
        {
            if (!NativeInterop.WTSEnumerateSessionsW(IntPtr.Zero, 0, 1, out var pSessionInfo, out var sessionCount))
            {
                Logger.LogError($"[UsersElectronSupport.EnumerateSessions] WTSEnumerateSessions failed: {Marshal.GetLastWin32Error()}");
                return;
            }
            try
            {
                var size = Marshal.SizeOf(typeof(NativeInterop.WTS_SESSION_INFO));
                for (var i = 0; i < sessionCount; i++)
                {
                    var sessionInfo = Marshal.PtrToStructure<NativeInterop.WTS_SESSION_INFO>(IntPtr.Add(pSessionInfo, i * size));
                    if (!onSession(sessionInfo))
                    {
                        break;
                    }
                }
            }
            finally
            {
                NativeInterop.WTSFreeMemory(pSessionInfo);
            }
        }

        public string GetSessionInfoAsString(int sessionId, NativeInterop.WTS_INFO_CLASS infoClass)
        {
            if (!NativeInterop.WTSQuerySessionInformationW(IntPtr.Zero, sessionId, infoClass, out var buffer, out _))
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                NativeInterop.WTSFreeMemory(buffer);
            }
        }

        /// <summary>
        /// The active session of the user, or -1. A local user's session belongs to this machine; a domain user's
        /// domain matches by its NetBIOS name or the first label of its DNS name.
        /// </summary>
        public int FindUserSession(string userName, string domain, bool isLocal)
        {
            var wantedDomain = isLocal ? Environment.MachineName : domain?.Split('.')[0];
            var found = -1;
            EnumerateSessions(session =>
            {
                if (session.State != NativeInterop.WTS_CONNECTSTATE_CLASS.WTSActive)
                {
                    return true;
                }
                var sessionUser = GetSessionInfoAsString(session.SessionId, NativeInterop.WTS_INFO_CLASS.WTSUserName);
                var sessionDomain = GetSessionInfoAsString(session.SessionId, NativeInterop.WTS_INFO_CLASS.WTSDomainName);
                if (string.Equals(sessionUser, userName, StringComparison.OrdinalIgnoreCase)
                    && (wantedDomain == null || string.Equals(sessionDomain, wantedDomain, StringComparison.OrdinalIgnoreCase)))
                {
                    found = session.SessionId;
                    return false;
                }
                return true;
            });
            return found;
        }

        /// <summary>Runs the action impersonating the user of the session; false when the user's token can't be had.</summary>
        public bool InvokeActionAsUser(int sessionId, Action action)
        {
            using (var token = QueryUserToken(sessionId, TokenType.TokenImpersonation))
            {
                if (token == null)
                {
                    return false;
                }
                WindowsIdentity.RunImpersonated(token, action);
                return true;
            }
        }

        /// <summary>
        /// Runs the action impersonating the user, who must be logged on; with runAsElevatedUser true the user's
        /// elevated (linked) token is used where UAC split the user's token.
        /// </summary>
        public void InvokeActionAsUser(string userName, string domain, bool? runAsElevatedUser, Action action)
        {
            var sessionId = FindUserSession(userName, domain, string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase));
            if (sessionId <= 0)
            {
                throw new InvalidOperationException($"User '{domain}\\{userName}' has no desktop session.");
            }

            using (var token = QueryUserToken(sessionId, TokenType.TokenImpersonation) ?? throw new InvalidOperationException($"No token for session {sessionId}."))
            {
                var linked = runAsElevatedUser == true ? LinkedToken(token) : null;
                using (linked)
                {
                    WindowsIdentity.RunImpersonated(linked ?? token, action);
                }
            }
        }

        /// <summary>Starts the program on the desktop of the session's user.</summary>
        public bool StartUserProgram(int sessionId, string exePath, string arguments)
        {
            using (var token = QueryUserToken(sessionId, TokenType.TokenPrimary))
            {
                if (token == null)
                {
                    return false;
                }

                var environment = IntPtr.Zero;
                try
                {
                    CreateEnvironmentBlock(out environment, token, false);
                    var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                    var commandLine = $"\"{exePath}\" {arguments}";
                    if (!CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, CreateUnicodeEnvironment, environment,
                            Path.GetDirectoryName(exePath), ref startupInfo, out var processInfo))
                    {
                        Logger.LogError($"[UsersElectronSupport.StartUserProgram] '{commandLine}' in session {sessionId} failed: {Marshal.GetLastWin32Error()}");
                        return false;
                    }
                    CloseHandle(processInfo.hThread);
                    CloseHandle(processInfo.hProcess);
                    Logger.Log($"[UsersElectronSupport.StartUserProgram] '{commandLine}' started in session {sessionId}, pid {processInfo.dwProcessId}.");
                    return true;
                }
                finally
                {
                    if (environment != IntPtr.Zero)
                    {
                        DestroyEnvironmentBlock(environment);
                    }
                }
            }
        }

        /// <summary>Starts the client app on a page ("--SetupGuide", "--JobManagement") in the session.</summary>
        public bool StartElectronApp(int sessionId, string page, string arguments)
        {
            return StartUserProgram(sessionId, GetScoutUiExePath(), $"--{page} {arguments}".TrimEnd());
        }

        /// <summary>Hands the arguments to the client app the user runs, keyed by the user as given.</summary>
        public Dictionary<string, MessageResponse> SendMessage(string user, string domain, string arguments)
        {
            var response = new MessageResponse { Status = false, Code = -1 };
            var sessionId = FindUserSession(user, domain, string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase));
            if (sessionId > 0)
            {
                var clientName = Path.GetFileNameWithoutExtension(ScoutUiExeName);
                if (!Process.GetProcessesByName(clientName).Any(p => p.SessionId == sessionId))
                {
                    response.Code = -2;
                }
                else
                {
                    response.Status = StartUserProgram(sessionId, GetScoutUiExePath(), arguments);
                    response.Code = response.Status ? 0 : Marshal.GetLastWin32Error();
                }
            }
            return new Dictionary<string, MessageResponse> { [user] = response };
        }

        #region Native

        private enum TokenType
        {
            TokenPrimary = 1,
            TokenImpersonation = 2
        }

        private const uint MaximumAllowed = 0x02000000;
        private const int SecurityImpersonation = 2;
        private const int TokenLinkedTokenClass = 19;
        private const uint CreateUnicodeEnvironment = 0x00000400;

        private static SafeAccessTokenHandle QueryUserToken(int sessionId, TokenType tokenType)
        {
            if (!WTSQueryUserToken(sessionId, out var userToken))
            {
                Logger.LogError($"[UsersElectronSupport.QueryUserToken] Session {sessionId}: {Marshal.GetLastWin32Error()}");
                return null;
            }
            try
            {
                return DuplicateTokenEx(userToken, MaximumAllowed, IntPtr.Zero, SecurityImpersonation, (int)tokenType, out var duplicate)
                    ? new SafeAccessTokenHandle(duplicate)
                    : null;
            }
            finally
            {
                CloseHandle(userToken);
            }
        }

        private static SafeAccessTokenHandle LinkedToken(SafeAccessTokenHandle token)
        {
            var buffer = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                return GetTokenInformation(token, TokenLinkedTokenClass, buffer, IntPtr.Size, out _)
                    ? new SafeAccessTokenHandle(Marshal.ReadIntPtr(buffer))
                    : null;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(int sessionId, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, IntPtr lpTokenAttributes, int impersonationLevel, int tokenType, out IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(SafeAccessTokenHandle tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(SafeAccessTokenHandle hToken, string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
            bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, SafeAccessTokenHandle hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        #endregion
    }
}
