/*
 * Finds the Windows domain of a user signed in to an active session on this machine, and the
 * domain the machine itself is joined to, by calling the WTS and NetAPI native functions.
 * GetUserDomain gets its sessions from ListLoggedOnUsers, which reads each active session's user
 * and domain through GetSessionInfoAsString, and then picks the single session whose user name
 * matches. GetMachineJoinedDomain keeps its answer in two instance fields for ten minutes. Each
 * native buffer is released in a finally block with its matching free function, WTSFreeMemory or
 * NetApiBufferFree.
 */
using ElteLix.Library;
using ElteLix.PrintScout.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ElteLix.PrintAgent.PrintTracker
{
    public class UserDomainRetriever : IUserDomainRetriever
    {
        /// <summary>
        /// Returns the domain only when exactly one active session has this user name, compared
        /// ordinally and so case-sensitively; zero or several matches give null. Only when a
        /// failure is swallowed because noThrow is true does control reach the machine check: an
        /// unjoined machine yields its machine name and a joined one yields null. With noThrow
        /// false the exception propagates.
        /// </summary>
        public string GetUserDomain(string username, bool noThrow)
        {
            try
            {
                var users = ListLoggedOnUsers();
                var usersMatching = users.Where(x => StringComparer.Ordinal.Equals(x.Username, username)).ToList();
                return (usersMatching.Count == 1) ? usersMatching.First().UserDomain : null;
            }
            catch (Exception e) when (noThrow)
            {
                Log.ReportDebug(10, string.Format("[UserDomainRetriever.GetUserDomain] Ignore exception: {0}", (object)e.Message));
            }
            return (GetMachineJoinedDomain(true) == null) ? Environment.MachineName : null;
        }

        private string cachedMachineDomain;
        private DateTime lastMachineDomainFetch;

        public string GetMachineJoinedDomain(bool noThrow)
        {
            // A new instance holds the default DateTime, so its first call always fetches; after
            // that, calls within ten minutes return cachedMachineDomain as it stands.
            if (DateTime.UtcNow < (lastMachineDomainFetch + TimeSpan.FromMinutes(10)))
            {
                return cachedMachineDomain;
            }

            // The time is stamped before the native call, so a failed lookup also starts a new
            // ten-minute window.
            lastMachineDomainFetch = DateTime.UtcNow;
            IntPtr bufferPtr = IntPtr.Zero;
            try
            {
                NetJoinStatus status;
                // A null server name asks about the local computer. A return of 0 means success,
                // and only the NetSetupDomainName status stores the name in the cache; a workgroup
                // or unjoined status falls through to null.
                int err = NetGetJoinInformation(null, out bufferPtr, out status);
                if (err == 0 && status == NetJoinStatus.NetSetupDomainName)
                {
                    cachedMachineDomain = Marshal.PtrToStringUni(bufferPtr);
                    return cachedMachineDomain;
                }
            }
            catch (Exception e) when (noThrow)
            {
                Log.ReportDebug(10, string.Format("[UserDomainRetriever.GetMachineJoinedDomain] Ignore exception: {0}", (object)e.Message));
            }
            finally
            {
                if (bufferPtr != IntPtr.Zero)
                {
                    NetApiBufferFree(bufferPtr);
                }
            }

            return null;
        }

        class User
        {
            public User(string userName, string userDomain, int sessionId)
            {
                Username = userName;
                UserDomain = userDomain;
                SessionId = sessionId;
            }

            public string Username { get; }
            public string UserDomain { get; }
            private int SessionId { get; }

            public override string ToString()
            {
                return string.Format("{0}@{1} {2}", Username, UserDomain, SessionId);
            }
        }

        /// <summary>
        /// The layout must mirror the native session entry (an id, a pointer to the station name
        /// and a state), because entries are copied straight out of the native array by size and
        /// offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WTS_SESSION_INFO
        {
            public int SessionId;
            IntPtr pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        /// <summary>
        /// Members take the values 0 upward in declaration order to match the native state codes
        /// read into State; reordering them would misread every session's state.
        /// </summary>
        enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit,
        }

        enum WTS_INFO_CLASS
        {
            WTSUserName = 5,
            WTSWinStationName = 6,
            WTSDomainName = 7,
            WTSConnectState = 8,
            WTSClientName = 10,
            WTSClientAddress = 14,
            WTSClientDisplay = 15,
            WTSClientProtocolType = 16,
            WTSIsRemoteSession = 29,
        }

        [DllImport("Wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool WTSEnumerateSessionsW(
                    IntPtr hServer,
                    [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
                    [MarshalAs(UnmanagedType.U4)] Int32 Version,
                    out IntPtr ppSessionInfo,
                    [MarshalAs(UnmanagedType.U4)] out Int32 pCount);

        [DllImport("Wtsapi32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool WTSQuerySessionInformationW(
                    IntPtr hServer,
                    int SessionId,
                    WTS_INFO_CLASS WTSInfoClass,
                    out IntPtr ppBuffer,
                    out int pBytesReturned);

        [DllImport("Wtsapi32.dll", SetLastError = true)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        static extern void WTSFreeMemory(IntPtr pMemory);
        
        private static List<User> ListLoggedOnUsers()
        {
            IntPtr hWTS_SESSION_INFO = IntPtr.Zero;

            try
            {
                Int32 count;
                // IntPtr.Zero selects the local server, Reserved must be 0 and Version 1. On
                // failure, Win32Exception is built from the last Win32 error, which SetLastError
                // keeps available.
                if (!WTSEnumerateSessionsW(IntPtr.Zero, 0, 1, out hWTS_SESSION_INFO, out count))
                {
                    throw new Win32Exception();
                }
                else
                {
                    var users = new List<User>();
                    int structSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                    for (int i = 0; i < count; ++i)
                    {
                        int itemPtrOffset = i * structSize;
                        // Entry i lies i * structSize bytes past the start of the array; with the
                        // 24-byte struct of a 64-bit process, entry 2 starts at offset 48.
                        WTS_SESSION_INFO wts_session_info = (WTS_SESSION_INFO)Marshal.PtrToStructure((IntPtr)((long)hWTS_SESSION_INFO + itemPtrOffset), typeof(WTS_SESSION_INFO));
                        // Only active sessions are kept, so disconnected or listening sessions
                        // never count toward a user match.
                        if (wts_session_info.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                        {
                            string _username = GetSessionInfoAsString(wts_session_info.SessionId, WTS_INFO_CLASS.WTSUserName);
                            string _userdomain = GetSessionInfoAsString(wts_session_info.SessionId, WTS_INFO_CLASS.WTSDomainName);
                            users.Add(new User(_username, _userdomain, wts_session_info.SessionId));
                        }
                    }
                    return users;
                }
            }
            finally
            {
                if (hWTS_SESSION_INFO != IntPtr.Zero)
                {
                    WTSFreeMemory(hWTS_SESSION_INFO);
                }
            }
        }

        private static string GetSessionInfoAsString(int sessionId, WTS_INFO_CLASS infoClass)
        {
            IntPtr buffer = IntPtr.Zero;

            try
            {
                int size = 0;
                if (!WTSQuerySessionInformationW(IntPtr.Zero, sessionId, infoClass, out buffer, out size))
                {
                    throw new Win32Exception();
                }
                // size counts bytes including the terminating null: halving gives UTF-16
                // characters and subtracting one drops the terminator, so a 10-byte result for a
                // four-letter name yields four characters.
                return Marshal.PtrToStringUni(buffer, size / 2 - 1);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    WTSFreeMemory(buffer);
                }
            }
        }

        enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined = 1,
            NetSetupWorkgroupName = 2,
            NetSetupDomainName = 3
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int NetGetJoinInformation(string server, out IntPtr domain,
            out NetJoinStatus status);

        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern int NetApiBufferFree(IntPtr Buffer);
    }
}
