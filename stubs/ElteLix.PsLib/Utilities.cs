// Stand-in for PsLib's Utilities: path, version, INI and resource helpers of the agent.
using System;
using System.IO;
using System.Reflection;

namespace ElteLix.PsLib
{
    public static class Utilities
    {
        public enum EpfLocations
        {
            EpfLocal,
        }

        /// <summary>Path.Combine that skips null parts.</summary>
        public static string PathCombine(params string[] parts) => Path.Combine(Array.FindAll(parts, part => part != null));

        /// <summary>The agent version as major.minor.build.</summary>
        public static string AgentSimpleVersion() => (Assembly.GetEntryAssembly() ?? typeof(Utilities).Assembly).GetName().Version.ToString(3);

        public static void CopyFile(string source, string destination)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
            File.Copy(source, destination, true);
        }

        /// <summary>The value of key in [section] of an INI file, or null.</summary>
        public static string LoadProfileString(string file, string section, string key)
        {
            using (var ini = new ConfigurationFile(file, false))
                return ini.GetString(section, key, null);
        }

        /// <summary>Copies the named resource (resource files under the resources folder) into the stream; a missing one leaves it empty.</summary>
        public static void ReadDataFromDisk<T>(PsResources resources, string name, EpfLocations location, T stream) where T : Stream
        {
            var path = resources.PathOf(name, location);
            if (!File.Exists(path)) return;
            using (var file = File.OpenRead(path))
                file.CopyTo(stream);
            stream.Position = 0;
        }
    }
}
