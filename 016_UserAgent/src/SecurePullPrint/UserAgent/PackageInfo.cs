/*
 * Reads package identity from an msix archive. It opens the archive as a zip, takes the first
 * entry whose path ends with AppxManifest.xml, and loads it as XML. Four attributes of the first
 * Identity element are then copied into an immutable object. The version is kept as text, and
 * TryGetVersion parses it on demand.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace SecurePullPrint.UserAgent
{
    /// <summary>
    /// Appx Package Info
    /// </summary>
    internal class PackageInfo
    {
        public PackageInfo(string name, string publisher, string version, string arch)
        {
            Name = name;
            Publisher = publisher;
            Version = version;
            ProcessorArchitecture = arch;
        }

        /// <summary>
        /// Get From AppxManifest.xml
        /// </summary>
        public static PackageInfo GetPackageInfo(string msixFile)
        {
            // The archive stays open only until the method returns, after the manifest has been
            // read.
            using var archive = ZipFile.OpenRead(msixFile);
            // Case-sensitive suffix match, so a manifest in a subfolder also matches; the first in
            // archive order wins.
            var entry = archive.Entries.FirstOrDefault(x => x.FullName.EndsWith("AppxManifest.xml"));
            if (entry == null)
            {
                throw new InvalidOperationException("AppxManifest.xml entry not found");
            }
            using var stream = entry.Open();
            var xmlDocument = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the manifest are not
            // fetched during Load.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stream);
            // Matches elements whose qualified name is exactly Identity, in any namespace; the
            // first in document order is used.
            var identities = System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.GetElementsByTagName("Identity"));
            var identity = System.Linq.Enumerable.FirstOrDefault<XmlElement>(identities);
            if (identity is null)
            {
                throw new InvalidOperationException("Identity node not found");
            }
            // GetAttribute returns an empty string for a missing attribute, so no property is ever
            // null.
            var name = identity.GetAttribute("Name");
            var publisher = identity.GetAttribute("Publisher");
            var version = identity.GetAttribute("Version");
            var arch = identity.GetAttribute("ProcessorArchitecture");
            return new PackageInfo(name, publisher, version, arch);
        }

        /// <summary>
        /// Appx Package Name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Publisher
        /// </summary>
        public string Publisher { get; }

        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Win32 Processor Architecture 
        /// </summary>
        public string ProcessorArchitecture { get; }

        public Version TryGetVersion()
        {
            return System.Version.TryParse(Version, out var version) ? version : null;
        }
    }
}
