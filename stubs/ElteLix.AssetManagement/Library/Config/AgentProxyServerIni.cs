// Stand-in for AssetManagement's AgentProxyServerIni: writes the proxy server file ([Main] Url, Username, Password) into a folder.
using System;
using System.IO;
using ElteLix.PsLib;

namespace ElteLix.AssetManagement.Library.Config
{
    public sealed class AgentProxyServerIni : IDisposable
    {
        readonly bool createIfMissing;
        readonly bool readOnly;
        string url, username, password;

        public AgentProxyServerIni(bool createIfMissing, bool readOnly)
        {
            this.createIfMissing = createIfMissing;
            this.readOnly = readOnly;
        }

        public void setUrl(string value) => url = value;
        public void setUsername(string value) => username = value;
        public void setPassword(string value) => password = value;

        public void write(string folder)
        {
            if (readOnly) return;
            using (var file = new ConfigurationFile(Path.Combine(folder, FileUtilities.AgentProxyServerFile), false) { CreateIfMissing = createIfMissing })
            {
                file.Set(PrintAgentNames.kSpSetupIniSectionMain, SpAgentProxyServerSettings.kUrl, url);
                file.Set(PrintAgentNames.kSpSetupIniSectionMain, SpAgentProxyServerSettings.kUsername, username);
                file.Set(PrintAgentNames.kSpSetupIniSectionMain, SpAgentProxyServerSettings.kPassword, password);
            }
        }

        public void Dispose()
        {
        }
    }
}
