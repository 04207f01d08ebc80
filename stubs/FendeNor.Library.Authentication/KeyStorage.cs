// Stand-in for the maker's sign-in library: keeps the sign-ins in one JSON file under the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using FendeNor.Library.Authentication.Interfaces;
using Newtonsoft.Json;

namespace FendeNor.Library.Authentication
{
    public class KeyStorage : IKeyStorage
    {
        private readonly string _file;

        public KeyStorage() : this(Path.Combine(Path.GetTempPath(), "FendeNor.KeyStorage.json"))
        {
        }

        public KeyStorage(string file)
        {
            _file = file ?? throw new ArgumentNullException(nameof(file));
        }

        public string GetKey(string key) => Load().TryGetValue(key, out var value) ? value : null;

        public void SetKey(string key, string value)
        {
            var keys = Load();
            if (value == null)
                keys.Remove(key);
            else
                keys[key] = value;
            File.WriteAllText(_file, JsonConvert.SerializeObject(keys));
        }

        private Dictionary<string, string> Load() =>
            File.Exists(_file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_file)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
    }
}
