using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElteLix.PrintAgent.Support
{
    /// <summary>
    /// A folder of the agent's log archive. A folder that is not there has no files or sub folders.
    /// </summary>
    public sealed class DirectoryInfoWrapper
    {
        private readonly DirectoryInfo directory;

        public DirectoryInfoWrapper(string path)
        {
            directory = new DirectoryInfo(path);
        }

        public string FullName => directory.FullName;

        public FileInfo[] GetFiles(string searchPattern)
        {
            return directory.Exists ? directory.GetFiles(searchPattern) : new FileInfo[0];
        }

        /// <summary>The sub folders in name order.</summary>
        public IEnumerable<DirectoryInfoWrapper> GetDirectories()
        {
            if (!directory.Exists)
                return Enumerable.Empty<DirectoryInfoWrapper>();
            return directory.GetDirectories()
                .OrderBy(d => d.Name, System.StringComparer.Ordinal)
                .Select(d => new DirectoryInfoWrapper(d.FullName))
                .ToArray();
        }

        /// <summary>The size in bytes of all files in the folder and its sub folders.</summary>
        public long GetLength()
        {
            return directory.Exists ? directory.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
        }
    }
}
