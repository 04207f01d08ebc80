// Stand-in for AssetManagement's AgentUdpTcpPortOverrideIni: writes the UDP/TCP port override file ([Main] UdpTcpPortOverride) into a folder.
using System;
using System.IO;
using ElteLix.PsLib;

namespace ElteLix.AssetManagement.Library.Config
{
    public sealed class AgentUdpTcpPortOverrideIni : IDisposable
    {
        readonly bool createIfMissing;
        readonly bool readOnly;
        string port;

        public AgentUdpTcpPortOverrideIni(bool createIfMissing, bool readOnly)
        {
            this.createIfMissing = createIfMissing;
            this.readOnly = readOnly;
        }

        public void setUdpTcpPortOverride(string value) => port = value;

        public void write(string folder)
        {
            if (readOnly) return;
            using (var file = new ConfigurationFile(Path.Combine(folder, FileUtilities.AgentUdpTcpPortOverrideFile), false) { CreateIfMissing = createIfMissing })
                file.Set(PrintAgentNames.kSpSetupIniSectionMain, SpAgentUdpTcpPortOverrideSettings.kUdpTcpPortOverride, port);
        }

        public void Dispose()
        {
        }
    }
}
