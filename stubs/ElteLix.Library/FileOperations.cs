// Stand-in for ElteLix.Library's FileOperations: file helpers.
using System;
using System.IO;

namespace ElteLix.Library
{
    public static class FileOperations
    {
        /// <summary>Deletes a file if it is there; a failure is logged, not thrown.</summary>
        public static void DeleteFileNoThrow(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception exception)
            {
                Log.ReportWarning("[FileOperations.DeleteFileNoThrow] Unable to delete '{0}': {1}", path, exception.Message);
            }
        }
    }
}
