// Stand-in for the maker's sign-in library: reads the sign-ins from one JSON file under the temp folder.
using System.Collections.Generic;
using System.IO;
using FendeNor.Library.Authentication.Interfaces;
using Newtonsoft.Json;

namespace FendeNor.Library.Authentication
{
    public class KeyStorage : IKeyStorage
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "FendeNor.KeyStorage.json");

        public string GetKey(string key) => Load().TryGetValue(key, out var value) ? value : null;

        private Dictionary<string, string> Load() =>
            File.Exists(_file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_file)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
    }
}
