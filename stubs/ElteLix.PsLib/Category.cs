// Stand-in for PsLib's Category: a named group of "key=value" entries (a single value stands for any key).
using System;

namespace ElteLix.PsLib
{
    public class Category
    {
        readonly string text;

        public Category(string name, string text)
        {
            Name = name;
            this.text = text;
        }

        public string Name { get; }

        public string GetValue(string key)
        {
            if (string.IsNullOrEmpty(text)) return null;
            if (!text.Contains('=')) return text.Trim();
            foreach (var line in text.Split('\n'))
            {
                var at = line.IndexOf('=');
                if (at > 0 && string.Equals(line.Substring(0, at).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(at + 1).Trim();
            }
            return null;
        }
    }
}
