// Stand-in for PsLib's AscensionFileLocking: creates a file other processes may be reading, without clashing with them.
using System;
using System.IO;
using System.Threading;

namespace ElteLix.PsLib
{
    public static class AscensionFileLocking
    {
        /// <summary>Creates (or touches) the file, retrying while another process holds it.</summary>
        public static void SafeFileCreate(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    using (new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { }
                    File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
                    return;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}
