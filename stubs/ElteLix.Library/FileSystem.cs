// Stand-in for ElteLix.Library's FileSystem: the 8.3 short form of a path (Windows GetShortPathName).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ElteLix.Library
{
    public static class FileSystem
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern uint GetShortPathNameW(string longPath, StringBuilder shortPath, uint bufferLength);

        /// <summary>The short path, or the path as given when it has none (or the call is not available).</summary>
        public static string GetShortPathName(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            try
            {
                var buffer = new StringBuilder(1024);
                var length = GetShortPathNameW(path, buffer, (uint)buffer.Capacity);
                return length == 0 || length > buffer.Capacity ? path : buffer.ToString();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return path;
            }
        }
    }
}
