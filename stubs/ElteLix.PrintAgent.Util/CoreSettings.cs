// Stand-in for the clientless agent's CoreSettings: the settings the job processors run with, in memory; each
// processor initialisation starts from fresh settings.
using System;
using System.IO;
using ElteLix.AssetManagement.Library.Snmp;

namespace ElteLix.PrintAgent.Util
{
    public class CoreSettings
    {
        public static CoreSettings Instance { get; internal set; } = new CoreSettings();

        /// <summary>Folder of the agent's log, queue and policy files.</summary>
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "ElteLixClientlessAgent");

        public AccountingSmtpSettings AccountingSMTP { get; } = new AccountingSmtpSettings();
        public DeviceMonitorSettings deviceMonitor { get; } = new DeviceMonitorSettings();
        public MobileSettings Mobile { get; } = new MobileSettings();

        public class AccountingSmtpSettings
        {
            public int Port { get; set; } = 587;
            public bool UseSSL { get; set; } = true;
        }

        public class DeviceMonitorSettings
        {
            public bool DisableHostnameLookup { get; set; }
            public int Port { get; set; } = 161;
            public ISnmpProtocolConfigurations ProtocolConfigurations { get; set; }
            public bool DeleteJobAfterProcessing { get; set; }
        }

        public class MobileSettings
        {
            /// <summary>Jobs from mobile and cloud print that ask for it are CG-wrapped.</summary>
            public bool CgwrapMobileCloudPrint { get; set; } = true;
        }
    }
}
