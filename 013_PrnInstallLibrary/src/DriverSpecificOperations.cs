/*
 * Finds, exports and imports the extra folders and registry data that belong to a v4 printer
 * driver's printer extension. For returns operations for a driver name only when the driver's
 * Version-4 registry entry holds a printer driver GUID. That GUID selects the driver's extension
 * association key, whose Reasons values name association keys, and each of those supplies an
 * ExtensionPath from which the folders to carry are derived. Export writes the folders under an
 * "additional-files" subfolder keyed by their original drive paths, and import copies them back to
 * the same absolute paths.
 */
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Operations that might differ between driver types
    /// </summary>
    public static class DriverSpecificOperations
    {
        /// <summary>
        /// Get the implementation for a given driver type
        /// </summary>
        /// <param name="driverName">Driver name to search for</param>
        /// <returns>The operations for a given driver</returns>
        public static IDriverSpecificOperations For(string driverName)
        {
            // A missing key, a missing or non-string PrinterDriverID value, or text that is not a
            // GUID all give null, meaning there are no driver-specific operations.
            using (var driverKey = Registry.LocalMachine.OpenSubKey($"SYSTEM\\CurrentControlSet\\Control\\Print\\Environments\\{Constants.Windows_x64}\\Drivers\\Version-4\\{driverName}"))
            {
                return Guid.TryParse(driverKey?.GetValue("PrinterDriverID") as string, out Guid driverGuid)
                    ? (IDriverSpecificOperations)new PrinterExtensionDriverSpecificOperations(driverGuid)
                    : null;
            }
        }
    }

    public class PrinterExtensionDriverSpecificOperations : IDriverSpecificOperations
    {
        private readonly string _driverKeyPath;

        public PrinterExtensionDriverSpecificOperations(Guid driverGuid)
        {
            // The triple braces wrap the GUID in literal braces, the braced form used in the
            // registry key name.
            _driverKeyPath = $@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\PrinterExtensionAssociations\Drivers\{{{driverGuid}}}";
        }

        public IEnumerable<string> ListAdditionalFolders()
        {
            // The HashSet drops duplicates when several associations point to the same extension
            // folder.
            return FindPrintExtensionAssociationKeyPaths()
                .Select(GetPrintExtensionExeFolderName)
                .Aggregate(new HashSet<string>(), (additionalFileFolders, folderName) =>
            {
                if (folderName == null)
                {
                    return additionalFileFolders;
                }

                additionalFileFolders.Add(folderName);

                // Example: an extension folder C:\Ext\Tool gives C:\Ext\CommonFiles, which is
                // added only when that folder exists.
                var commonFilesFolderName = Path.GetFullPath(Path.Combine(folderName, "..", "CommonFiles"));
                if (Directory.Exists(commonFilesFolderName))
                {
                    additionalFileFolders.Add(commonFilesFolderName);
                }

                return additionalFileFolders;
            });
        }

        public void ExportAdditionalFolders(string dst, IEnumerable<string> additionalFolders)
        {
            // Null arguments are logged and the call returns instead of throwing.
            if (dst == null || additionalFolders == null)
            {
                Logger.LogError($"[PrinterExtensionDriverSpecificOperations.ExportAdditionalFolders] invalid arguments: dst={dst}, additionalFolders={additionalFolders}");
                return;
            }

            var additionalFilesCopyDestination = Path.Combine(dst, "additional-files");
            foreach (var additionalFolder in additionalFolders)
            {
                // Each folder must be a drive-letter path; the colon becomes an underscore, so
                // C:\Ext\Tool is stored as additional-files\C_\Ext\Tool.
                if (additionalFolder[1] != ':')
                {
                    throw new InvalidOperationException("sourceFolder should contain driver letters");
                }
                Helper.CopyFolderContents(additionalFolder, Path.Combine(additionalFilesCopyDestination, additionalFolder.Replace(':', '_')));
            }
        }

        public void ImportAdditionalFolders(string src, IEnumerable<string> additionalFolders)
        {
            if (src == null || additionalFolders == null)
            {
                Logger.LogError($"[PrinterExtensionDriverSpecificOperations.ImportAdditionalFolders] invalid arguments: src={src}, additionalFolders={additionalFolders}");
                return;
            }

            var additionalFilesCopySource = Path.Combine(src, "additional-files");
            foreach (var additionalFolder in additionalFolders)
            {
                if (additionalFolder[1] != ':')
                {
                    throw new InvalidOperationException("sourceFolder should contain driver letters");
                }
                // This reverses the export mapping: additional-files\C_\Ext\Tool is copied back to
                // C:\Ext\Tool.
                Helper.CopyFolderContents(Path.Combine(additionalFilesCopySource, additionalFolder.Replace(':', '_')), Path.Combine(additionalFolder));
            }
        }

        public IDictionary<string, byte[]> ExportAdditionalRegistryKeys()
        {
            using (var associationKeys = Registry.LocalMachine.OpenSubKey(_driverKeyPath))
            {
                // With no association key for this GUID nothing is exported; the key is opened
                // only to test that it exists.
                if (associationKeys == null)
                {
                    return new Dictionary<string, byte[]>();
                }
            }

            // The driver's own association key is exported together with every association key
            // named under its Reasons.
            var additionalRegistryKeyPaths = FindPrintExtensionAssociationKeyPaths().Append(_driverKeyPath);
            var additionalRegistryKeys = Helper.ExportRegistry(RegistryHive.LocalMachine, additionalRegistryKeyPaths);
            return additionalRegistryKeys;
        }

        public void ImportAdditionalRegistryKeys(IDictionary<string, byte[]> keys)
        {
            // Keys are written under the local machine hive, the same hive they were exported
            // from.
            Helper.ImportRegistry(RegistryHive.LocalMachine, keys);
        }

        private static string GetPrintExtensionExeFolderName(string keyName)
        {
            using (var printExtensionKey = Registry.LocalMachine.OpenSubKey(keyName))
            {
                var extensionPathValue = printExtensionKey?.GetValue("ExtensionPath");
                // A missing key or a value that is not a string gives null, which
                // ListAdditionalFolders skips.
                if (extensionPathValue is string extensionPath)
                {
                    return ExtractPrintExtensionFolderName(extensionPath);
                }
            }

            return null;
        }

        internal static string ExtractPrintExtensionFolderName(string extensionPathValue)
        {
            if (extensionPathValue == null)
            {
                return null;
            }

            // Example: C:\Ext\Tool\app.exe gives C:\Ext\Tool.
            if (extensionPathValue.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetParentFolder(extensionPathValue);
            }

            // Example: for C:\Ext\Tool\app.exe /run, the search finds ".exe " and cuts just after
            // ".exe", leaving C:\Ext\Tool\app.exe, whose folder is C:\Ext\Tool; a match at index 0
            // is not accepted.
            var exeIndex = extensionPathValue.IndexOf(".exe ", StringComparison.InvariantCultureIgnoreCase);
            if (exeIndex > 0)
            {
                return GetParentFolder(extensionPathValue.Substring(0, exeIndex + ".exe ".Length - 1));
            }

            Logger.Log($"[DriverSpecificOperations.ExtractPrintExtensionFolderName] PrinterExtensionPath does not contain an exe, skipped");
            return null;
        }

        private IEnumerable<string> FindPrintExtensionAssociationKeyPaths()
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey($@"{_driverKeyPath}\Reasons"))
            {
                // ToList runs the query while the key is still open; left deferred, the query
                // would read the key after the using block had disposed it.
                return registryKey == null
                    ? new List<string>()
                    : registryKey.GetValueNames()
                        .Select(name => registryKey.GetValue(name) as string)
                        .Where(value => value != Guid.Empty.ToString("B"))
                        .Select(associateKeyName => $@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\PrinterExtensionAssociations\Associations\{associateKeyName}")
                        .ToList();
            }
        }

        private static string GetParentFolder(string path)
        {
            // A root path has no parent, so this throws instead of returning null.
            var parent = Directory.GetParent(path)?.FullName ?? throw new Exception(path + " shouldn't be root level");
            return parent;
        }
    }
}
