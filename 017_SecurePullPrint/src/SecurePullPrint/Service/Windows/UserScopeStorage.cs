/*
 * Reads, writes and deletes files for a named user in a folder under the ApplicationData special
 * folder. Each public method logs the request, passes a small file lambda to InvokeAsUser, and
 * logs the outcome. InvokeAsUser checks the relative path, picks the domain and elevation flag,
 * and runs the lambda inside the action given to InvokeActionAsUser. The full path is built inside
 * that action, so ApplicationData is looked up while that call is in effect.
 */
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service.OsSpecific;
using SecurePullPrint.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SecurePullPrint.Service.Windows
{
    internal class UserScopeStorage : IUserScopeStorage
    {
        /// <summary>
        /// Every file sits below this folder name under ApplicationData, so changing it means
        /// earlier files are no longer found.
        /// </summary>
        public static readonly string PathPrefix = "PrintScout";

        public void Delete(string userName, string domainName, string path)
        {
            Logger.Log($"[UserScopeStorage.Delete] {userName}@{domainName} deleting {path}");
            // Deleting a file that is not there does nothing. The lambda returns true only to give
            // InvokeAsUser a result type.
            InvokeAsUser(userName, domainName, path, targetFile =>
            {
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }
                return true;
            });
            Logger.LogVerbose($"[UserScopeStorage.Delete] {userName}@{domainName} {path} deleted.");
        }

        public byte[] Read(string userName, string domainName, string path)
        {
            Logger.Log($"[UserScopeStorage.Read] {userName}@{domainName} reading {path}");
            var result = InvokeAsUser(userName, domainName, path, targetFile =>
            {
                if (File.Exists(targetFile))
                {
                    return File.ReadAllBytes(targetFile);
                }
                // A missing file gives null rather than an empty array, and the log below reports
                // it as 0 bytes.
                return null;
            });
            Logger.LogVerbose($"[UserScopeStorage.Read] {userName}@{domainName} {path} {result?.Length ?? 0} bytes read.");

            return result;
        }

        private static readonly UsersElectronSupport _usersElectronSupport = new UsersElectronSupport();
        /// <summary>
        /// Built once so that checking each path character is a set lookup.
        /// </summary>
        private static readonly HashSet<char> _invalidPathChars = new HashSet<char>(Path.GetInvalidPathChars());

        private static T InvokeAsUser<T>(string userName, string domainName, string path, Func<string, T> fileOperation)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("'userName' cannot be empty.");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("'path' cannot be empty.");
            }

            // The plain substring test also rejects harmless names such as "a..b", as well as any
            // newline.
            if (path.Contains("..") || path.Contains("\n") || path.Any(c => _invalidPathChars.Contains(c)))
            {
                throw new ArgumentException("'path' contains invalid characters.");
            }

            // This rejects "C:\x" and "\x", and also "a:b", because of the volume separator check.
            if (Path.IsPathRooted(path) || path.Contains(Path.VolumeSeparatorChar))
            {
                throw new ArgumentException("'path' must be a relative path.");
            }

            // With no domain, the elevated flag is true and the machine name is used as the
            // domain. With a domain such as "CORP", null is passed and the domain is kept.
            bool? runAsElevatedUser = (string.IsNullOrWhiteSpace(domainName)) ? true : (bool?)null;
            domainName = string.IsNullOrWhiteSpace(domainName) ? Environment.MachineName : domainName;

            // Set by the closure. It stays default (null for byte[]) if the action never runs the
            // lambda.
            T result = default(T);
            _usersElectronSupport.InvokeActionAsUser(userName, domainName, runAsElevatedUser, () =>
            {
                // For example, "jobs\1.bin" becomes <ApplicationData>\<PathPrefix>\jobs\1.bin.
                var fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), PathPrefix, path);
                result = fileOperation(fullPath);
            });
            return result;
        }

        public void Write(string userName, string domainName, string path, byte[] data)
        {
            Logger.Log($"[UserScopeStorage.Write] {userName}@{domainName} writing {path}");
            InvokeAsUser(userName, domainName, path, targetFile =>
            {
                // Creates any missing subfolders. For a bare "a.bin", this is just the prefix
                // folder.
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                // Null data writes an empty file, and any existing file is overwritten.
                File.WriteAllBytes(targetFile, data ?? new byte[0]);
                return true;
            });
            Logger.LogVerbose($"[UserScopeStorage.Write] {userName}@{domainName} {path} {data?.Length ?? 0} bytes written.");
        }
    }
}
