using System.Collections.Generic;
using ElteLix.SecurePullPrint.Core;

namespace ElteLix.SecurePullPrint.Service.OsSpecific
{
    /// <summary>Users, sessions, shortcuts and directory lookups, as the OS provider serves them.</summary>
    public interface IUsers
    {
        void CreateShortcuts(string setupGuideShortcutName, string jobManagementShortcutName);
        bool JobManagementShortcutExists();
        string LocalUserDomain();
        int FindALoggedInUserSession();
        DesktopUser QueryUserSession(int sessionId);
        IEnumerable<DesktopUser> ListDesktopUsers();
        string QueryUserSessionForLocale(int userSessionId);
        string FindUserDomain(string user);
        string FindUserEmail(string user);
        string[] GetUserGroups(string userPrincipalName);

        /// <summary>The session of the user, or 0 or less when the user has none.</summary>
        int FindUserSession(string userName, string domain, bool isLocal);

        /// <summary>Starts the client app in the session with its page (e.g. "SetupGuide") and arguments.</summary>
        bool StartElectronApp(int sessionId, string page, string arguments);
    }
}
