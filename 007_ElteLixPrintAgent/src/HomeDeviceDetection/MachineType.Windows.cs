/*
 * Decides whether this machine counts as a mobile PC. When the override is supported, a DWORD
 * under the agent's registry key decides. Otherwise the chassis type is read from WMI's
 * Win32_SystemEnclosure class and cached in static fields. RefreshInfo sets refreshed only after a
 * successful read, so a failed query is tried again on the next IsMobilePc call.
 */
namespace ElteLix.PrintAgent.HomeDeviceDetection
{
    using System;
    using System.Management;
    using System.DirectoryServices.ActiveDirectory;
    using Microsoft.Win32;
    using ElteLix.PrintAgent.Logging;
    using Library;

    internal static class MachineType
    {
        /// <summary>
        /// Set only after a successful WMI read. A failed query leaves it false so the next call
        /// queries again, and a success stops any further queries for the life of the process.
        /// </summary>
        private static bool refreshed;
        /// <summary>
        /// Stays Unknown until a WMI read succeeds, which makes IsMobilePc return false while the
        /// query keeps failing.
        /// </summary>
        private static MachineChassis ChassisType = MachineChassis.Unknown;

        /// <summary>
        /// The member values line up with the integer codes of the WMI ChassisTypes property, so
        /// the plain cast below lands on the matching member.
        /// </summary>
        public enum MachineChassis
        {
            Other = 1,
            Unknown = 2,
            Desktop = 3,
            LowProfileDesktop = 4,
            PizzaBox = 5,
            MiniTower = 6,
            Tower = 7,
            Portable = 8,
            Laptop = 9,
            Notebook = 10,
            Handheld = 11,
            DockingStation = 12,
            AllInOne = 13,
            SubNotebook = 14,
            SpaceSaving = 15,
            LunchBox = 16,
            MainSystemChassis = 17,
            ExpansionChassis = 18,
            SubChassis = 19,
            BusExpansionChassis = 20,
            PeripheralChassis = 21,
            StorageChassis = 22,
            RackMountChassis = 23,
            SealedCasePc = 24
        }

        private static void RefreshInfo()
        {
            // already been fetched from WMI, no need to call it again
            // ManagementObjectSearcher is resource intensive
            if (refreshed) return;
            try
            {
                Usable.Using(
                    () => new ManagementPrincipal("Win32_SystemEnclosure", $"{IoPermissionHelper.HardwareClassesNamespace}"),
                    (hardware) =>
                    {
                        // The queried value is unboxed as UInt16, widened to int and cast to the
                        // enum, so a reported 9 becomes Laptop. Any exception here skips the line
                        // that sets refreshed.
                        ChassisType = (MachineChassis)Convert.ToInt32((UInt16)hardware.Query["ChassisTypes"]);
                    });

                refreshed = true;
            }

            catch (Exception exception)
            {
                Logger.Error(exception.ToString());
            }
        }

        public static bool IsMobilePc()
        {
            // With the override supported, only the registry decides and WMI is never touched: any
            // nonzero DWORD means mobile and 0 means not.
            if (LocalConfigImpl.IsOverrideSupported)
            {
                RegistryOperations.ReadDWordRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.OverrideMachineTypeDetection, out var machineTypeDetection);
                Logger.Log("MachineType for windows " + machineTypeDetection);
                return machineTypeDetection != 0;
            }
            if (!refreshed)
            {
                RefreshInfo();
            }

            // Only these five chassis kinds count as mobile. Desktop, Tower, AllInOne, Unknown and
            // every other value give false.
            return ChassisType == MachineChassis.Portable ||
                   ChassisType == MachineChassis.Laptop ||
                   ChassisType == MachineChassis.Notebook ||
                   ChassisType == MachineChassis.SubNotebook ||
                   ChassisType == MachineChassis.Handheld;
        }
    }
}
