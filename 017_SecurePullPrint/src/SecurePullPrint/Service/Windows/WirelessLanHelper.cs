/*
 * Reads Wi-Fi connection details from the Windows Native Wifi API through P/Invoke. GetWifiSsid
 * parses an interface GUID, opens a client handle and queries that interface's current connection.
 * It copies the native result into managed structs, frees the native buffer and returns the SSID
 * decoded as UTF-8, closing the handle in a finally block. ListWirelessInterfaces enumerates the
 * interfaces the same way and writes each one's connection state, mode, profile and association
 * data to the console. The nested structs and enums mirror native layouts field by field, so their
 * order, sizes and marshalling attributes decide whether the copied data lines up.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

using ElteLix.SecurePullPrint.Core;

namespace SecurePullPrint.Service.Windows {
    // P/Invoke structures for C# 
    // source: 
    //    WlanQueryInterface - http://www.pinvoke.net/default.aspx/wlanapi/WlanQueryInterface.html
    //    dot11 encoding - http://msdn.microsoft.com/en-us/library/windows/desktop/ff540819%28v=vs.85%29.aspx
    class WirelessLanHelper {
        #region wrapper methods

        /// <summary>
        ///     Given the interface id, gets the current wifi Ssid.
        /// </summary>
        /// <param name="interfaceId">
        ///     Something like {6D49A216-FC59-4DAB-B829-0452E55BCE91}.
        /// </param>
        /// <returns>
        ///     Null if it can't find an SSID entry for the given interface id - SSID value otherwise.
        /// </returns>
        public static string GetWifiSsid(string interfaceId) {
            var ifGuid = Guid.TryParse(interfaceId, out Guid result);
            
            if (!ifGuid) {
                Logger.LogVerbose($"[WirelessLanHelper.GetWifiSsid] Return null. interfaceId '{result}' not a GUID.");
                return null;
            }
            
            uint negotiatedVersion;
            IntPtr clientHandle;
            // Client version 2 is requested; negotiatedVersion is read back but not used
            // afterwards.
            const int ClientVersionVistaAndUp = 2;

            uint hr = WlanOpenHandle(ClientVersionVistaAndUp, IntPtr.Zero, out negotiatedVersion, out clientHandle);
            // Throws before the try block, so a failed open leaves no handle to close.
            ThrowOnWlanError(hr, "WlanOpenHandle");

            try {
                uint sz;
                IntPtr connectionAttributesPointer;
                // The API allocates the buffer returned in connectionAttributesPointer, and the
                // caller must release it with WlanFreeMemory; the returned size sz is not checked.
                hr = WlanQueryInterface(clientHandle, result, WLAN_INTF_OPCODE.current_connection, IntPtr.Zero, out sz, out connectionAttributesPointer, IntPtr.Zero);

                // These two codes mean the interface has no current connection to report.
                // Returning here still runs the finally block that closes the handle.
                if (hr == ERROR_NOT_FOUND || hr == ERROR_INVALID_STATE) {
                    // It's entirely acceptable for a certain InterfaceGUID to 
                    // have no connection info. No SSID in this case.
                    return null;
                }
                ThrowOnWlanError(hr, "WlanQueryInterface");

                // yoink the connection attributes
                var connectionAttributes = (WLAN_CONNECTION_ATTRIBUTES)Marshal.PtrToStructure(connectionAttributesPointer, typeof(WLAN_CONNECTION_ATTRIBUTES));
                // PtrToStructure has already copied the fields, including the inline string and
                // byte arrays, into the managed struct, so the native buffer can be freed before
                // they are read.
                WlanFreeMemory(connectionAttributesPointer);
                
                // Logs the profile name, state and association summary produced by the struct's
                // ToString overrides.
                Logger.LogVerbose($"[WirelessLanHelper.GetWifiSsid] Found {connectionAttributes}");

                // Goes through DOT11_SSID.ToString, which decodes only the reported SSID length.
                return connectionAttributes.wlanAssociationAttributes.dot11Ssid.ToString();
            }
            finally {
                WlanCloseHandle(clientHandle, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Console-only diagnostic. Unlike GetWifiSsid, it reports failures by printing the error
        /// code and returning or skipping, not by throwing.
        /// </summary>
        public static void ListWirelessInterfaces() {
            uint negotiatedVersion;
            IntPtr clientHandle;
            const int ClientVersionVistaAndUp = 2;
            
            uint hr = WlanOpenHandle(ClientVersionVistaAndUp, IntPtr.Zero, out negotiatedVersion, out clientHandle);

            if (hr != ERROR_SUCCESS) {
                Console.WriteLine($"failed WlanOpenHandle {hr}");
                return;
            }

            IntPtr ifListPointer;
            hr = WlanEnumInterfaces(clientHandle, IntPtr.Zero, out ifListPointer);

            if (hr != ERROR_SUCCESS) {
                Console.WriteLine($"failed WlanEnumInterfaces {hr}");
                return;
            }
            
            // The constructor copies every entry into a managed array, which is why the list
            // buffer can be freed on the next line while the loop still uses the interfaces.
            var ifList = new WLAN_INTERFACE_INFO_LIST(ifListPointer);
            WlanFreeMemory(ifListPointer);

            foreach (var ifInfo in ifList.Interfaces) {
                uint sz;
                IntPtr connectionAttributesPointer;

                // Here any non-success code, including the two no-connection codes GetWifiSsid
                // tolerates, only prints a message and moves on to the next interface.
                hr = WlanQueryInterface(clientHandle, ifInfo.InterfaceGuid, WLAN_INTF_OPCODE.current_connection, IntPtr.Zero, out sz, out connectionAttributesPointer, IntPtr.Zero);

                if (hr != ERROR_SUCCESS) {
                    Console.WriteLine($"failed WlanQueryInterface {hr}");
                    continue;
                }

                WLAN_CONNECTION_ATTRIBUTES connectionAttributes = (WLAN_CONNECTION_ATTRIBUTES)Marshal.PtrToStructure(connectionAttributesPointer, typeof(WLAN_CONNECTION_ATTRIBUTES));

                WlanFreeMemory(connectionAttributesPointer);

                Console.WriteLine();
                // Enum fields print their member names; a value with no matching member prints as
                // its number.
                Console.WriteLine("connection state   : " + connectionAttributes.isState.ToString());
                Console.WriteLine("connection mode    : " + connectionAttributes.wlanConnectionMode.ToString());
                Console.WriteLine("connection profile : " + connectionAttributes.strProfileName);
                Console.WriteLine("connection attr    : " + connectionAttributes.wlanAssociationAttributes.ToString());
            }

            // Closed only after the loop, because each WlanQueryInterface call needs the open
            // handle.
            WlanCloseHandle(clientHandle, IntPtr.Zero);
        }

        /// <summary>
        /// SetLastError is false because these functions report errors through their return value,
        /// which callers compare with the ERROR_ constants.
        /// </summary>
        [DllImport("Wlanapi", SetLastError = false)]
        [SuppressUnmanagedCodeSecurity]
        static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("Wlanapi", SetLastError = false)]
        [SuppressUnmanagedCodeSecurity]
        static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("Wlanapi", SetLastError = false)]
        static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("Wlanapi", SetLastError = false)]
        static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        /// <summary>
        /// LPStruct marshals the Guid as a pointer to a GUID, as the native function expects.
        /// </summary>
        [DllImport("Wlanapi", SetLastError = false)]
        static extern uint WlanQueryInterface(IntPtr hClientHandle, [MarshalAs(UnmanagedType.LPStruct)][In] Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode, IntPtr pReserved, out uint pdwDataSize, out IntPtr ppData, IntPtr pWlanOpcodeValueType);

        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Win32 error codes. This one and the next are the ones GetWifiSsid treats as "no
        /// connection".
        /// </summary>
        private const int ERROR_NOT_FOUND = 1168;
        private const int ERROR_INVALID_STATE = 5023;

        /// <summary>
        /// Turns any non-zero code into an InvalidOperationException carrying the operation name
        /// and the code.
        /// </summary>
        private static void ThrowOnWlanError(uint errorCode, string operation) {
            if (errorCode != ERROR_SUCCESS) {
                throw new InvalidOperationException($"Faile {operation}. ErrorCode:{errorCode}");
            }
        }

        #endregion wrapper methods

        #region Variable Length  Arrays

        /// <summary>
        /// Reads the native variable-length list by hand: two 4-byte integers (item count and
        /// index), followed by that many WLAN_INTERFACE_INFO entries packed back to back.
        /// </summary>
        class WLAN_INTERFACE_INFO_LIST {
            public int dwNumberOfItems { get; }
            public int dwIndex { get; }
            public WLAN_INTERFACE_INFO[] Interfaces { get; }
            
            public WLAN_INTERFACE_INFO_LIST(IntPtr intPtr) {
                this.dwNumberOfItems = Marshal.ReadInt32(intPtr);
                intPtr += 4;
                this.dwIndex = Marshal.ReadInt32(intPtr);
                intPtr += 4;
                this.Interfaces = new WLAN_INTERFACE_INFO[this.dwNumberOfItems];
                for (int i = 0; i < this.dwNumberOfItems; i++) {
                    this.Interfaces[i] = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(intPtr, typeof(WLAN_INTERFACE_INFO));
                    // The step is the marshalled entry size: a 16-byte GUID, 256 UTF-16 characters
                    // (512 bytes) and a 4-byte state, so 532 bytes per entry.
                    intPtr += Marshal.SizeOf(typeof(WLAN_INTERFACE_INFO));
                }
            }
        }
        #endregion

        #region structs

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_INTERFACE_INFO {
            public Guid InterfaceGuid;

            /// <summary>
            /// With CharSet.Unicode, ByValTStr with SizeConst 256 is an inline buffer of 256
            /// two-byte characters, not a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strInterfaceDescription;
            public WLAN_INTERFACE_STATE isState;

            public override string ToString() {
                return strInterfaceDescription;
            }
        }

        /// <summary>
        /// Field order must match the native connection attributes layout, since PtrToStructure
        /// fills fields in declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_CONNECTION_ATTRIBUTES {
            public WLAN_INTERFACE_STATE isState;
            public WLAN_CONNECTION_MODE wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;
            
            // wlan_association from wlan.h goes here
            public WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
            /// <summary>
            /// Part of the layout, but neither method reads it.
            /// </summary>
            public WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;

            public override string ToString() {
                return $"{strProfileName} {isState} {wlanAssociationAttributes}";
            }
        }

        // wlan.h WLAN_ASSOCIATION_ATTRIBUTES
        struct WLAN_ASSOCIATION_ATTRIBUTES {
            /// <summary>
            /// GetWifiSsid reads only this field. ListWirelessInterfaces prints it together with
            /// the signal quality through ToString.
            /// </summary>
            public DOT11_SSID dot11Ssid;
            public DOT11_BSS_TYPE dot11BssType;
            public DOT11_MAC_ADDRESS dot11Bssid;

            public DOT11_PHY_TYPE dot11PhyType;

            public uint uDot11PhyIndex;
            public uint wlanSignalQuality;
            public uint ulRxRate;
            public uint ulTxRate;

            public override string ToString() {
                return $"ssid:{this.dot11Ssid.ToString()} signal:{this.wlanSignalQuality}";
            }
        }
        
        struct DOT11_MAC_ADDRESS {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ucDot11MacAddress;

            public override string ToString() {
                // Gives hyphen-separated hex pairs such as "AA-BB-CC-DD-EE-FF" only when the array
                // holds exactly six bytes; otherwise it gives an empty string.
                return ucDot11MacAddress?.Length == 6 ?
                    BitConverter.ToString(ucDot11MacAddress) :
                    string.Empty;
            }
        }

        // wlan.h DOT11_SSID
        struct DOT11_SSID {
            /// <summary>
            /// Count of meaningful bytes in ucSSID; ToString decodes only this many.
            /// </summary>
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ucSSID;

            public override string ToString() {
                // Clamps the length to the 32-byte buffer: a length of 7 decodes the first 7
                // bytes, and any length above 32 decodes all 32.
                return ucSSID?.Length == 32 ?
                    Encoding.UTF8.GetString(ucSSID, 0, (int)Math.Min(uSSIDLength, 32)) :
                    string.Empty;
            }
        }
        #endregion

        #region enums
        // wlanapi.h
        enum WLAN_INTERFACE_STATE : int {
            /// <summary>
            /// Explicit values must match the native state codes, because the int is copied
            /// straight from native memory.
            /// </summary>
            not_ready = 0,
            connected = 1,
            ad_hoc_network_formed = 2,
            disconnecting = 3,
            disconnected = 4,
            associating = 5,
            discovering = 6,
            authenticating = 7
        }

        // wlan.h
        enum WLAN_CONNECTION_MODE : int {
            /// <summary>
            /// Implicit numbering runs from profile = 0 to invalid = 5.
            /// </summary>
            profile,        // A profile will be used to make the connection.
            temporary_profile,  // A temporary profile will be used to make a connection.
            discovery_secure,  // Secure discovery will be used to make the connection.
            discovery_unsecure,  // Unsecure discovery will be used to make the connection.
            auto,           // Connection initiated by wireless service automatically using a persistent profile.
            invalid
        }

        /// <summary>
        /// Members without explicit values count up from the one before. current_connection, the
        /// opcode both methods query, is therefore 7, and statistics and rssi follow msm_start as
        /// 0x10000101 and 0x10000102.
        /// </summary>
        enum WLAN_INTF_OPCODE : uint {
            autoconf_start = 0x000000000,
            autoconf_enabled,
            background_scan_enabled,
            media_streaming_mode,
            radio_state,
            bss_type,
            interface_state,
            current_connection,
            channel_number,
            supported_infrastructure_auth_cipher_pairs,
            supported_adhoc_auth_cipher_pairs,
            supported_country_or_region_string_list,
            current_operation_mode,
            supported_safe_mode,
            certified_safe_mode,
            hosted_network_capable,
            management_frame_protection_capable,
            autoconf_end = 0x0fffffff,
            msm_start = 0x10000100,
            statistics,
            rssi,
            msm_end = 0x1fffffff,
            security_start = 0x20010000,
            security_end = 0x2fffffff,
            ihv_start = 0x30000000,
            ihv_end = 0x3fffffff
        }

        // wlan.h DOT11_BSS_TYPE 
        enum DOT11_BSS_TYPE : int {
            infrastructure = 1,
            independent = 2,
            any = 3
        }

        // wlan.h DOT11_PHY_TYPE
        enum DOT11_PHY_TYPE : uint {
            unknown = 0,
            /// <summary>
            /// any shares the value 0 with unknown, so formatting 0 may show either name.
            /// </summary>
            any = unknown,
            fhss = 1,
            dsss = 2,
            irbaseband = 3,
            ofdm = 4,
            hrdsss = 5,
            erp = 6,
            ht = 7,
            vht = 8,
            IHV_start = 0x80000000,
            IHV_end = 0xffffffff
        }

        // source: http://msdn.microsoft.com/en-us/library/windows/desktop/ms706687%28v=vs.85%29.aspx
        enum DOT11_AUTH_ALGORITHM : uint {
            // first half for non IHV
            _80211_OPEN = 1,
            _80211_SHARED_KEY = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_NONE = 5,
            RSNA = 6,
            RSNA_PSK = 7,
            IHV_START = 0x80000000,
            // second half for IHV
            IHV_END = 0xffffffff
        }

        enum DOT11_CIPHER_ALGORITHM : uint {
            // first half for non IHV
            NONE = 0x00,
            WEP40 = 0x01,
            TKIP = 0x02,
            CCMP = 0x04,
            WEP104 = 0x05,
            WPA_USE_GROUP = 0x100,
            /// <summary>
            /// Shares 0x100 with WPA_USE_GROUP, so either name may appear when that value is
            /// formatted.
            /// </summary>
            RSN_USE_GROUP = 0x100,
            WEP = 0x101,
            IHV_START = 0x80000000,
            // second half for IHV
            IHV_END = 0xffffffff
        }

        /// <summary>
        /// Fills out the tail of WLAN_CONNECTION_ATTRIBUTES; neither method reads these fields.
        /// </summary>
        struct WLAN_SECURITY_ATTRIBUTES {
            /// <summary>
            /// UnmanagedType.Bool marshals each flag as a 4-byte Win32 BOOL, which keeps the enums
            /// after them at the right offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bSecurityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bOneXEnabled;
            public DOT11_AUTH_ALGORITHM dot11AuthAlgorithm;
            public DOT11_CIPHER_ALGORITHM dot11CipherAlgorithm;
        }
        #endregion
    }
}
