// Stand-in for PsLib's ConfigurationFile: an INI-style file of "name=value" lines, "[Section]" headers giving names a "Section." prefix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ElteLix.PsLib
{
    public class ConfigurationFile : IDisposable
    {
        readonly string path;
        readonly Dictionary<string, string> items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        bool changed;

        /// <summary>Reads the file (a missing one is empty); readOnly files are never written.</summary>
        public ConfigurationFile(string path, bool readOnly)
        {
            this.path = path;
            ReadOnly = readOnly;
            RootName = Path.GetFileNameWithoutExtension(path);
            if (!File.Exists(path)) return;
            var section = string.Empty;
            string last = null;
            foreach (var line in File.ReadAllLines(path))
            {
                var text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2).Trim() + ".";
                    continue;
                }
                var at = text.IndexOf('=');
                if (at > 0 && text.Substring(0, at).All(c => char.IsLetterOrDigit(c) || c == '.' || c == '_'))
                {
                    last = section + text.Substring(0, at);
                    items[last] = text.Substring(at + 1);
                }
                else if (last != null)
                {
                    items[last] += Environment.NewLine + line;
                }
            }
        }

        public bool ReadOnly { get; }

        /// <summary>Name of the file's root section (the file name); names under it may be written without it.</summary>
        public string RootName { get; }

        public bool CreateIfMissing { get; set; }

        public bool KeyExists(string section, string key) => Find(Name(section, key)) != null;

        public string Get(string section, string key) => Find(Name(section, key));

        public string GetString(string section, string key, string defaultValue) => Find(Name(section, key)) ?? defaultValue;

        public bool GetBool(string section, string key, bool defaultValue) =>
            bool.TryParse(Find(Name(section, key)), out var value) ? value : defaultValue;

        public string GetEncryptedString(string section, string key, string defaultValue)
        {
            var value = Find(Name(section, key));
            return value == null ? defaultValue : Encryption.DecryptData(value);
        }

        /// <summary>The value at a full name, or null.</summary>
        public string RawItem(string name) => Find(name);

        /// <summary>string for a value, object for a name with values under it, null when there is neither.</summary>
        public Type Type(string section, string name)
        {
            if (Find(name) != null) return typeof(string);
            var prefix = Strip(name) + ".";
            return items.Keys.Any(item => Strip(item).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) ? typeof(object) : null;
        }

        public void Set(string section, string key, string value)
        {
            items[Name(section, key)] = value;
            changed = true;
        }

        /// <summary>Writes the file when values were set (and it exists or may be created).</summary>
        public void WriteIfNeeded()
        {
            if (!changed || ReadOnly || (!File.Exists(path) && !CreateIfMissing)) return;
            var text = new StringBuilder();
            foreach (var group in items.GroupBy(item => item.Key.Contains('.') ? item.Key.Substring(0, item.Key.LastIndexOf('.')) : string.Empty))
            {
                if (group.Key.Length > 0) text.AppendLine("[" + group.Key + "]");
                foreach (var item in group)
                    text.AppendLine(item.Key.Substring(group.Key.Length == 0 ? 0 : group.Key.Length + 1) + "=" + item.Value);
            }
            File.WriteAllText(path, text.ToString());
            changed = false;
        }

        public void Dispose() => WriteIfNeeded();

        static string Name(string section, string key) => string.IsNullOrEmpty(section) ? key : section + "." + key;

        string Strip(string name) =>
            name.StartsWith(RootName + ".", StringComparison.OrdinalIgnoreCase) ? name.Substring(RootName.Length + 1) : name;

        string Find(string name) =>
            items.TryGetValue(name, out var value) || items.TryGetValue(Strip(name), out value) || items.TryGetValue(RootName + "." + name, out value) ? value : null;
    }
}
