// Stand-in for PsLib's PsUtils: directory helpers that retry while another process (a virus scanner, an indexer) holds the folder.
using System;
using System.IO;
using System.Threading;

namespace ElteLix.PsLib
{
    public static class PsUtils
    {
        const int Attempts = 5;
        const int DelayMilliseconds = 100;

        public static void PatientDirectoryCreate(string path)
        {
            Patiently(() => Directory.CreateDirectory(path));
        }

        /// <summary>Deletes the folder; with integrateSubFolders its files and sub folders go with it.</summary>
        public static void PatientDirectoryDelete(string path, bool integrateSubFolders = false)
        {
            Patiently(() =>
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, integrateSubFolders);
            });
        }

        static void Patiently(Action action)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception x) when ((x is IOException || x is UnauthorizedAccessException) && attempt < Attempts)
                {
                    Thread.Sleep(DelayMilliseconds * attempt);
                }
            }
        }
    }
}
