using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ScoutPrintSupportApp.Native
{
    /// <summary>
    /// The user32 and app-model calls that App and MainWindow make.
    /// </summary>
    internal static class NativeMethods
    {
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        public enum GetWindowCmd : uint
        {
            HWNDFIRST = 0,
            HWNDLAST = 1,
            HWNDNEXT = 2,
            HWNDPREV = 3,
            OWNER = 4,
            CHILD = 5,
            ENABLEDPOPUP = 6
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_OVERLAPPED = 0x00000000,
            WS_MAXIMIZEBOX = 0x00010000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_THICKFRAME = 0x00040000,
            WS_SYSMENU = 0x00080000,
            WS_HSCROLL = 0x00100000,
            WS_VSCROLL = 0x00200000,
            WS_DLGFRAME = 0x00400000,
            WS_BORDER = 0x00800000,
            WS_MAXIMIZE = 0x01000000,
            WS_CLIPCHILDREN = 0x02000000,
            WS_CLIPSIBLINGS = 0x04000000,
            WS_DISABLED = 0x08000000,
            WS_VISIBLE = 0x10000000,
            WS_MINIMIZE = 0x20000000,
            WS_CHILD = 0x40000000,
            WS_POPUP = 0x80000000
        }

        [Flags]
        public enum WindowStylesEx : uint
        {
            WS_EX_LEFT = 0x00000000,
            WS_EX_DLGMODALFRAME = 0x00000001,
            WS_EX_NOPARENTNOTIFY = 0x00000004,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_ACCEPTFILES = 0x00000010,
            WS_EX_TRANSPARENT = 0x00000020,
            WS_EX_MDICHILD = 0x00000040,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_WINDOWEDGE = 0x00000100,
            WS_EX_CLIENTEDGE = 0x00000200,
            WS_EX_CONTEXTHELP = 0x00000400,
            WS_EX_RIGHT = 0x00001000,
            WS_EX_RTLREADING = 0x00002000,
            WS_EX_LEFTSCROLLBAR = 0x00004000,
            WS_EX_CONTROLPARENT = 0x00010000,
            WS_EX_STATICEDGE = 0x00020000,
            WS_EX_APPWINDOW = 0x00040000,
            WS_EX_LAYERED = 0x00080000,
            WS_EX_NOINHERITLAYOUT = 0x00100000,
            WS_EX_NOREDIRECTIONBITMAP = 0x00200000,
            WS_EX_LAYOUTRTL = 0x00400000,
            WS_EX_COMPOSITED = 0x02000000,
            WS_EX_NOACTIVATE = 0x08000000
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public override string ToString() => $"({Left},{Top})-({Right},{Bottom})";
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWINFO
        {
            public int cbSize;
            public RECT rcWindow;
            public RECT rcClient;
            public uint dwStyle;
            public uint dwExStyle;
            public uint dwWindowStatus;
            public uint cxWindowBorders;
            public uint cyWindowBorders;
            public ushort atomWindowType;
            public ushort wCreatorVersion;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowInfo(IntPtr hwnd, ref WINDOWINFO pwi);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, GetWindowCmd uCmd);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentApplicationUserModelId(ref int applicationUserModelIdLength, StringBuilder applicationUserModelId);

        /// <summary>
        /// The application user model id of the process, or null when it runs without package identity.
        /// </summary>
        public static string TryGetAppIdentity()
        {
            try
            {
                int length = 0;
                int result = GetCurrentApplicationUserModelId(ref length, null);
                if (result != ERROR_INSUFFICIENT_BUFFER)
                {
                    return null; // APPMODEL_ERROR_NO_APPLICATION / APPMODEL_ERROR_NO_PACKAGE
                }

                var buffer = new StringBuilder(length);
                result = GetCurrentApplicationUserModelId(ref length, buffer);
                return result == 0 ? buffer.ToString() : null;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return null;
            }
        }

        public static string TryGetWindowClassName(IntPtr hWnd)
        {
            var buffer = new StringBuilder(256);
            return GetClassName(hWnd, buffer, buffer.Capacity) > 0 ? buffer.ToString() : null;
        }

        public static string TryGetWindowText(IntPtr hWnd)
        {
            var buffer = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            return GetWindowText(hWnd, buffer, buffer.Capacity) > 0 ? buffer.ToString() : string.Empty;
        }

        /// <summary>
        /// Follows the owner chain to its top window; the flag tells whether that window is disabled.
        /// </summary>
        public static (IntPtr, bool) GetTopOwnerWindow(IntPtr hWnd)
        {
            var top = hWnd;
            for (var owner = GetWindow(top, GetWindowCmd.OWNER); owner != IntPtr.Zero && owner != top; owner = GetWindow(top, GetWindowCmd.OWNER))
            {
                top = owner;
            }

            return (top, !IsWindowEnabled(top));
        }
    }
}
