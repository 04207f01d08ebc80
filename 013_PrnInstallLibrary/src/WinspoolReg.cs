/*
 * Copies a registry key to a file and back with the native save and restore calls, and resolves an
 * account name to its string SID. Save and Restore first enable a privilege on the process token:
 * backup for saving, restore for restoring. They then open the key under the given hive, run the
 * save or restore, and close the key handle in a finally block. GetUserSid uses the two-call
 * pattern: a sizing call that must fail, then a call with buffers of the reported size.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    public class WinspoolReg
    {
        #region DLLImports

        //Open the Specified Registry Key.
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RegOpenKey(IntPtr hKey, [In]String lpSubKey, int ulOptions, int samDesired, out IntPtr phkResult);

        //	Writes  the registry keys and subkeys to the specified file. 
        [DllImport("advapi32.dll", EntryPoint = "RegSaveKeyW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int RegSaveKey(IntPtr hKey, string lpFile, int lpSecurityAttributes);

        //Insert the contents of the specified file into the specified Registry key
        [DllImport("advapi32.dll", EntryPoint = "RegRestoreKeyW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RegRestoreKey(IntPtr hKey, string lpFile, int flag);

        //Close the Specified Registry Key.
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RegCloseKey(IntPtr hKey);

        //Retrieve Access Token Handle.
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int OpenProcessToken(IntPtr processHandle, int desiredAccess, ref IntPtr tokenhandle);

        //close the specified handle so the Restore and Save methods can work
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int CloseHandle(IntPtr handle);

        //Retrieves a pseudo handle for the current process
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr GetCurrentProcess();

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
            public Int32 LowPart;
            public Int32 HighPart;
        }

        //Retrieves the LUID used on a specified system to locally represent the specified privilege name.
        [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValueW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int LookupPrivilegeValue(string lpsystemname, string lpname,[MarshalAs(UnmanagedType.Struct)] ref LUID lpLuid);

        /// <summary>
        /// Holds exactly one LUID and attribute pair, which is enough because AdjustTokenPrivilege
        /// enables one privilege per call; PrivilegeCount must stay 1 to match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_PRIVILEGES
        {
            public Int32 PrivilegeCount;
            public LUID Luid;
            public Int32 Attributes;
        }

        //Enables or disables privileges in a specifid access Token
        [DllImport("advapi32.dll", EntryPoint = "AdjustTokenPrivileges", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int AdjustTokenPrivileges(IntPtr tokenhandle, Boolean disableprivs,[MarshalAs(UnmanagedType.Struct)] ref TOKEN_PRIVILEGES Newstate, Int32 bufferlength, IntPtr PreivousState, Int32 Returnlength);
        /// <summary>
        /// REG_FORCE_RESTORE lets a restore proceed even when other handles to the key are open.
        /// </summary>
        private const int KEY_READ = 0x20019;
        private const int KEY_WRITE = 0x20006;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int REG_FORCE_RESTORE = 0x00000008;

        //Retrieves a security identifier (SID) for a given Account Name or Domain Name.
        [DllImport("advapi32.dll", EntryPoint = "LookupAccountNameW", SetLastError = true, CharSet=CharSet.Unicode)]
        static extern bool LookupAccountName(string lpSystemName, string lpAccountName, [MarshalAs(UnmanagedType.LPArray)] byte[] sid, ref uint cbSid, StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse);

        enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        } 

        //Converts a security identifier (SID) to a string format suitable for display, storage, or transmission.
        [DllImport("advapi32", EntryPoint = "ConvertSidToStringSidW", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool ConvertSidToStringSid([MarshalAs(UnmanagedType.LPArray)] byte[] pSid, out IntPtr ptrSid);
        #endregion
        #region PublicMethods
        /// <summary>
        /// Overwrites subKey under hive with the key tree stored in filePath. The key must already
        /// exist, because it is opened with write access, not created.
        /// </summary>
        public static void Restore(RegistryHive hive, string subKey, string filePath)
        {
            EnabledPrivilege("SeRestorePrivilege");

            IntPtr phkResult;  
            // RegistryHive values equal the predefined root handles. Converting through int keeps
            // the sign extension those handles carry on 64-bit: LocalMachine becomes
            // 0xFFFFFFFF80000002, not 0x80000002.
            Helper.EnsureSuccess(RegOpenKey(new IntPtr((int)hive), subKey, 0, KEY_WRITE, out phkResult));
            try
            { 
                Helper.EnsureSuccess(RegRestoreKey(phkResult, filePath, REG_FORCE_RESTORE));
            }
            finally
            {
                Helper.EnsureSuccess(RegCloseKey(phkResult));
            }

        }

        /// <summary>
        /// Writes subKey and all its subkeys under hive to filePath. The native save will not
        /// overwrite an existing file, so filePath must not exist yet.
        /// </summary>
        public static void Save(RegistryHive hive, string subKey, string filePath)
        {
            EnabledPrivilege("SeBackupPrivilege");

            IntPtr phkResult;
            Helper.EnsureSuccess(RegOpenKey(new IntPtr((int)hive), subKey, 0, KEY_READ, out phkResult));
            try
            {
                // Passing 0 gives no security attributes, so the new file gets a default security
                // descriptor.
                Helper.EnsureSuccess(RegSaveKey(phkResult, filePath, 0));
            }
            finally
            {
                Helper.EnsureSuccess(RegCloseKey(phkResult));
            }

        }

        /// <summary>
        /// Looks up userAccountName on the local machine (null system name) and returns its SID as
        /// text. The domain buffer is only there because the API requires one.
        /// </summary>
        public static string GetUserSid(string userAccountName)
        {

            Logger.Log("[WinspoolPrinter.GetUserSid] Get SID of user account '" + userAccountName + "'");

            // A new StringBuilder starts with capacity 16, so the first call offers a 16-character
            // domain buffer. If that is too small, the API replaces the count with the size it
            // needs.
            StringBuilder domainName = new StringBuilder();
            uint cchReferencedDomainName = (uint)(domainName.Capacity);
            uint sidLen = 0;

            SID_NAME_USE sidUse;
            // With a null SID buffer and sidLen 0 this call must fail. Success would mean no sizes
            // were reported, so it is treated as an error.
            if(LookupAccountName(null, userAccountName, null, ref sidLen, domainName, ref cchReferencedDomainName, out sidUse))
                throw new Exception("LookupAccountName should fail on zero buffer.");

            var err = Marshal.GetLastWin32Error();
            // Only insufficient-buffer means the sizes were filled in; any other code, such as for
            // an unknown account, is raised as a Win32Exception.
            if (err != Constants.ERROR_INSUFFICIENT_BUFFER)
                throw new System.ComponentModel.Win32Exception(err);

            // The reported domain count already includes the terminating null, so no extra slot is
            // added.
            domainName.EnsureCapacity((int)cchReferencedDomainName);
            byte[] sid = new byte[sidLen];
            Helper.EnsureTrue(LookupAccountName(null, userAccountName, sid, ref sidLen, domainName, ref cchReferencedDomainName, out sidUse));
            Helper.EnsureTrue(ConvertSidToStringSid(sid, out var ptrSid));

            try
            {
                return Marshal.PtrToStringAuto(ptrSid);
            }
            finally
            { 
                // FreeHGlobal releases the memory with LocalFree, the allocator that
                // ConvertSidToStringSid uses. It runs after PtrToStringAuto has copied the text
                // into a managed string.
                Marshal.FreeHGlobal(ptrSid);
            }
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Changes the process token itself, so the privilege stays enabled after the token handle
        /// is closed.
        /// </summary>
        static void EnabledPrivilege(string privilege)
        {
            IntPtr token = IntPtr.Zero;
            // Only TOKEN_ADJUST_PRIVILEGES is requested, which is all the adjustment needs while
            // no previous state is asked for.
            Helper.EnsureNonZero(OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES, ref token));
            try
            {
                AdjustTokenPrivilege(token, privilege);
            }
            finally
            {
                Helper.EnsureNonZero(CloseHandle(token));
            }
        }

        static void AdjustTokenPrivilege(IntPtr tokenHandle, string lpname)
        {
            // Create a sturcture w/LUID that corresponds to the privilege.
            LUID tmpLuid = new LUID();
            Helper.EnsureNonZero(LookupPrivilegeValue(null, lpname, ref tmpLuid));

            // Create a TOKEN_PRIVILEGES structure that incorporates our LUID and add
            // the SE_PRIVILEGE_ENABLED attribute
            TOKEN_PRIVILEGES tmpPriv = new TOKEN_PRIVILEGES();
            tmpPriv.PrivilegeCount = 1;
            tmpPriv.Luid = tmpLuid;
            tmpPriv.Attributes = SE_PRIVILEGE_ENABLED;

            // false means enable the listed privilege rather than disable all; zero length and a
            // null previous-state pointer skip returning the old settings.
            Helper.EnsureNonZero(AdjustTokenPrivileges(tokenHandle, false, ref tmpPriv, 0, IntPtr.Zero, 0));
        }
        #endregion
    }
}
