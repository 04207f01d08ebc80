/*
 * Windows operations on users and their desktop sessions. The code places the product's all-users
 * shortcuts and URL protocol registration, finds active Terminal Services sessions and reads their
 * user name, domain and UI locale, and passes directory lookups to an ActiveDirectorySearcher.
 * Session scans read the native array from WTSEnumerateSessionsW by offset and free it afterwards.
 * The locale is read inside InvokeActionAsUser for the session. CreateShortcuts logs any exception
 * instead of throwing it.
 */
using Ionic.Zip;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service;
using ElteLix.SecurePullPrint.Service.OsSpecific;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using static ElteLix.SecurePullPrint.Service.ActiveDirectorySearcher;

namespace SecurePullPrint.Service.Windows
{
    public class Users : UsersElectronSupport, IUsers, IUsersElectronSupport
    {
        public void CreateShortcuts(string setupGuideShortcutName, string jobManagementShortcutName)
        {
            try
            {
                // BaseDirectory normally ends in a separator, so Directory is the base folder
                // itself. For example, C:\App\bin\ gives Directory C:\App\bin and Parent C:\App.
                var basePath = new FileInfo(AppDomain.CurrentDomain.BaseDirectory);
                var printAgentPath = basePath.Directory?.Parent?.FullName;
                if (printAgentPath == null)
                {
                    throw new Exception($"Cannot work out printAgentPath from {AppDomain.CurrentDomain.BaseDirectory}");
                }
                var installPath = printAgentPath;
                var scoutUiExePath = GetScoutUiExePath();

                // Shortcuts in the company/product folder that target either executable are
                // removed before new ones are created.
                ShortcutHelper.DeleteTargetedShortcutForAllUsers(BrandingHelper.CompanyShortcutFolderName + "/" + BrandingHelper.ProductName, Path.Combine(installPath, @"Electron\electron.exe"));
                ShortcutHelper.DeleteTargetedShortcutForAllUsers(BrandingHelper.CompanyShortcutFolderName + "/" + BrandingHelper.ProductName, scoutUiExePath);

                // An empty setup guide name skips protocol registration. The name is not used
                // otherwise.
                if (!string.IsNullOrEmpty(setupGuideShortcutName))
                {
                    Logger.Log("[Users.CreateShortcuts] Registering SetupGuide protocol handler");
                    RegisterProtocolHandler(scoutUiExePath);
                }

                if (!string.IsNullOrEmpty(jobManagementShortcutName))
                {
                    // Create JobManagement shortcut
                    Logger.Log("[Users.CreateShortcuts] Creating JobManagement shortcut...");

                    string nativeJobManagementPath = scoutUiExePath;
                    string shortCutArguments = "--JobManagement";
                    // "== true" treats a null Registry or a null flag as not serverless.
                    if (ServiceLocator.Registry?.IsBlueprintServerlessMode == true)
                    {
                        // In serverless mode the shortcut opens the Windows notification settings
                        // URI and takes no arguments.
                        nativeJobManagementPath = "ms-settings:notifications";
                        shortCutArguments = null;
                    }

                    Logger.Log($"[Users.CreateShortcuts] Target:{nativeJobManagementPath} {shortCutArguments}");
                    // The display name is stripped of characters that are not allowed in file
                    // names before ".lnk" is appended. The UI executable is passed again, next to
                    // the app identifier string.
                    ShortcutHelper.CreateShortcutForAllUsers(nativeJobManagementPath, shortCutArguments, CleanPath(jobManagementShortcutName) + ".lnk", "ElteLix.FendeNor.JobManagement", scoutUiExePath, BrandingHelper.CompanyShortcutFolderName + "/" + BrandingHelper.ProductName, "");
                }

            }
            catch (Exception exception)
            {
                Logger.LogError("[Users.CreateShortcuts] exception: {0}", exception.Message);
            }
        }

        /// <summary>
        /// True if the product folder holds any shortcut at all, not only the job management one.
        /// </summary>
        public bool JobManagementShortcutExists()
        {
            return ShortcutHelper.ShortcutFolderHasAnyShortcut(BrandingHelper.CompanyShortcutFolderName + "/" + BrandingHelper.ProductName);
        }

        /// <summary>
        /// Registers the 'fendenor' url protocol handler in the registry so that hyperlinks can launch into scout to the setup guide.
        /// </summary>
        /// <param name="exePath">Full path to the executable to be registered as the handler.</param>
        /// <exception cref="ArgumentNullException"><paramref name="exePath"/> is null.</exception>
        /// <exception cref="ArgumentException">
        ///   <paramref name="exePath"/> is not null, but contains invalid path characters.
        /// </exception>
        private static void RegisterProtocolHandler(string exePath)
        {
            if (exePath == null) { throw new ArgumentNullException(nameof(exePath)); }

            var invalidChars = Path.GetInvalidPathChars();
            // Rejects characters that are invalid anywhere in a path, before anything is written
            // to the registry.
            if (exePath.Any(a => invalidChars.Contains(a))) { throw new ArgumentException("exePath contains invalid chars."); }

            // Writes under HKEY_CLASSES_ROOT, which needs administrative rights, and overwrites
            // any existing "fendenor" registration.
            using (var classesRoot = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("fendenor", true))
            {
                // The default value labels the protocol, and the empty "URL Protocol" value is
                // what marks the key as a URL scheme in Windows.
                classesRoot.SetValue("", "URL:Setup Guide");
                classesRoot.SetValue("URL Protocol", "");

                using (var defaultIcon = classesRoot.CreateSubKey("DefaultIcon") ?? throw new Exception("Failed to create SubKey 'DefaultICon'"))
                {
                    // Uses icon index 0 of the executable.
                    defaultIcon.SetValue("", $"{exePath},0");
                }

                using (var shellSubKey = classesRoot.CreateSubKey("shell") ?? throw new Exception("Failed to create SubKey 'shell'"))
                using (var openSubKey = shellSubKey.CreateSubKey("open") ?? throw new Exception("Failed to create SubKey 'open'"))
                using (var command = openSubKey.CreateSubKey("command") ?? throw new Exception("Failed to create SubKey 'command'"))
                {
                    // The executable path and %1 are quoted so spaces survive, and %1 receives the full
                    // clicked URL, as one argument, after --SetupGuide.
                    command.SetValue("", $"\"{exePath}\" --SetupGuide \"%1\" --");
                }
            }
        }

        private static string CleanPath(string path)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            // Drops each character that is invalid in a file name and keeps the order of the rest.
            // For example, "Jobs: My/Print" becomes "Jobs MyPrint".
            return path.Aggregate(new StringBuilder(), (total, next) => invalidChars.Contains(next) ? total : total.Append(next)).ToString();
        }

        public string LocalUserDomain()
        {
            return ElteLix.SecurePullPrint.Service.UserExtensions.MachineGuidLocalUserDomain();
        }

        /// <summary>Finds a logged in user session.</summary>
        /// <returns>The session ID of a logged in user or, -1 if a user session could not be found.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int FindALoggedInUserSession()
        {
            // Server handle zero means the local server, 0 is the reserved argument and 1 is the
            // required version. On failure the method falls through to -1.
            if (NativeInterop.WTSEnumerateSessionsW(IntPtr.Zero, 0, 1, out var pSessionInfo, out var sessionCount) == true)
            {
                try
                {
                    for (var i = 0; i < sessionCount; i++)
                    {
                        // Entries are packed end to end, so entry i starts at i times the struct
                        // size from the array start.
                        int session_info_size = i * Marshal.SizeOf(typeof(NativeInterop.WTS_SESSION_INFO));
                        IntPtr addr = IntPtr.Add(pSessionInfo, session_info_size);
                        var sessionInfo = (NativeInterop.WTS_SESSION_INFO)Marshal.PtrToStructure(addr, typeof(NativeInterop.WTS_SESSION_INFO));
                        // The first active session in the returned order wins. Disconnected or
                        // idle sessions are skipped.
                        if (sessionInfo.State == NativeInterop.WTS_CONNECTSTATE_CLASS.WTSActive)
                        {
                            var sessionId = sessionInfo.SessionId;
                            var userName = GetSessionInfoAsString(sessionId, NativeInterop.WTS_INFO_CLASS.WTSUserName);
                            Logger.Log($"[Users.FindALoggedInUserSession] Found logged in user '{userName}'");
                            return sessionId;
                        }
                    }
                }
                finally
                {
                    // Runs on the early return as well, so the native array is always freed after
                    // a successful enumeration.
                    NativeInterop.WTSFreeMemory(pSessionInfo);
                }
            }
            Logger.Log("[Users.FindALoggedInUserSession] Could not find a logged on user session");
            return -1;
        }

        public DesktopUser QueryUserSession(int sessionId)
        {
            var userName = GetSessionInfoAsString(sessionId, NativeInterop.WTS_INFO_CLASS.WTSUserName);
            var domain = GetSessionInfoAsString(sessionId, NativeInterop.WTS_INFO_CLASS.WTSDomainName);
            // No check is made here. The strings are whatever GetSessionInfoAsString returns for
            // the session.
            return new DesktopUser { Name = userName, Domain = domain, SessionId = sessionId };
        }

        public IEnumerable<DesktopUser> ListDesktopUsers()
        {
            var users = new List<DesktopUser>();
            // The callback returns true for every session and adds only the active ones.
            EnumerateSessions(sessionInfo =>
            {
                if (sessionInfo.State == NativeInterop.WTS_CONNECTSTATE_CLASS.WTSActive)
                {
                    users.Add(QueryUserSession(sessionInfo.SessionId));
                }
                return true;
            });
            return users;
        }

        private readonly ActiveDirectorySearcher _activeDirectorySearcher = new ActiveDirectorySearcher();

        /// <summary>
        /// A separate static instance is used for the locale call, although this class itself
        /// derives from UsersElectronSupport.
        /// </summary>
        private static readonly UsersElectronSupport _usersElectronSupport = new UsersElectronSupport();

        public string QueryUserSessionForLocale(int userSessionId)
        {
            string result = null;
            _usersElectronSupport.InvokeActionAsUser(userSessionId, () =>
            {
                // CurrentUICulture is read inside the action, so it reflects whatever culture is
                // in effect while InvokeActionAsUser runs it.
                result = CultureInfo.CurrentUICulture.Name;
            });

            Logger.Log($"[Users.QueryUserSessionForLocale] Found locale '{result}'");

            // Falls back to "en" if the action left the result null.
            return result ?? "en";
        }

        /// <summary>
        /// The NoThrow variant is used for each directory lookup here, so failures come back as a
        /// return value instead of an exception.
        /// </summary>
        public string FindUserDomain(string user)
        {
            return _activeDirectorySearcher.FindUserDomainNoThrow(user);
        }

        public string FindUserEmail(string user)
        {
            return _activeDirectorySearcher.FindUserEmailNoThrow(user);
        }

        public string[] GetUserGroups(string userPrincipalName)
        {
            return _activeDirectorySearcher.GetUserGroupsNoThrow(userPrincipalName);
        }
    }
}
