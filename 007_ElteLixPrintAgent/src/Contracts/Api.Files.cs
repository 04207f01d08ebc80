using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts
{
    public partial class Api
    {
        static readonly ConcurrentDictionary<string, (System.DateTime written, Api[] apis)> Loaded =
            new ConcurrentDictionary<string, (System.DateTime, Api[])>();

        /// <summary>
        /// The API's hash (Base64), which the injectors check requests against.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string HashBase64;

        /// <summary>The public APIs saved in the file; null when there is no file. Read again only after the file changed.</summary>
        public static IList<Api> FromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var written = File.GetLastWriteTimeUtc(path);
            if (!Loaded.TryGetValue(path, out var cached) || cached.written != written)
            {
                using (var stream = File.OpenRead(path))
                    cached = (written, (Api[])new DataContractSerializer(typeof(Api[])).ReadObject(stream));
                Loaded[path] = cached;
            }
            return cached.apis.ToList();
        }

        public static void ToFile(IList<Api> apis, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
                new DataContractSerializer(typeof(Api[])).WriteObject(stream, apis.ToArray());
        }

        /// <summary>Forgets the API lists read so far.</summary>
        public static void Dispose() => Loaded.Clear();
    }

    /// <summary>
    /// Public API lists with a meaning of their own.
    /// </summary>
    public static class APIs
    {
        /// <summary>Every API is public: the one entry "all".</summary>
        public static IList<Api> All => new List<Api> { new Api { Name = "all" } };
    }
}
