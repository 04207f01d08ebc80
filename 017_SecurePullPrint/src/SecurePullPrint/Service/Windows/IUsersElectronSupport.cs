using System.Collections.Generic;

namespace SecurePullPrint.Service.Windows
{
    /// <summary>Starting programs and the client app in users' desktop sessions, and messaging the client app.</summary>
    public interface IUsersElectronSupport
    {
        int FindUserSession(string userName, string domain, bool isLocal);
        bool StartUserProgram(int sessionId, string exePath, string arguments);
        bool StartElectronApp(int sessionId, string page, string arguments);
        Dictionary<string, UsersElectronSupport.MessageResponse> SendMessage(string user, string domain, string arguments);
    }
}
