using System;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;

namespace ElteLix.SecurePullPrint.Service
{
    public static class UserExtensions
    {
        /// <summary>
        /// The domain under which local (non-domain) users of this machine are known to the cloud: the machine's
        /// GUID (HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid), or the machine name when it can't be read.
        /// </summary>
        public static string MachineGuidLocalUserDomain()
        {
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    if (key?.GetValue("MachineGuid") is string machineGuid && machineGuid.Length > 0)
                    {
                        return machineGuid;
                    }
                }
            }
            catch (Exception x)
            {
                Logger.LogVerbose($"[UserExtensions.MachineGuidLocalUserDomain] {x.Message}");
            }
            return Environment.MachineName;
        }
    }
}
