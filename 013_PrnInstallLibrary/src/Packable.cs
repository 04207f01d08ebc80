/*
 * Base for named objects that write themselves as indented JSON and compare their Name with
 * another name ignoring case, by ordinal rules.
 */
using System;
using System.Runtime.Versioning;
using Newtonsoft.Json;

namespace PrnInstallLibrary
{
    public abstract class Packable
    {
        public string? Name { get; set; }
        public string? Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public bool CaseInsensitiveNameIs(string name)
        {
            return Name.Equals(name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
