/*
 * Installs, removes, provisions and registers Windows app packages through one PackageManager,
 * blocking on each asynchronous deployment call and writing progress text to the TextWriter given
 * at construction. InstallPsa reads the package identity from the msix and compares its version
 * with the highest already provisioned package of that name. If the provisioned one is older it is
 * removed; then the file is staged, the single matching staged package is found, and its family is
 * provisioned for all users. UninstallPsa can first clear registry association values, then
 * removes every registration found for the current user and each profile SID, deprovisions each
 * matching family, and keeps the first failure code. Admin status is computed once per instance
 * and checked before each all-users operation, and CheckResult turns every DeploymentResult into
 * an ExitCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Microsoft.Win32;

namespace SecurePullPrint.UserAgent
{
    /// <summary>
    /// Manage appx
    /// </summary>
    internal class AppxManager
    {
        /// <summary>
        /// All progress and error text goes here. The constructor rejects null, so OutputWriteLine
        /// needs no null check.
        /// </summary>
        private readonly TextWriter _output;
        /// <summary>
        /// Default package name for UninstallPsa, and also the ordinal prefix matched against
        /// registry value data in RemovePsaAssociation.
        /// </summary>
        private const string ScoutPsaPackageName = "ScoutPrintSupportApp";
        /// <summary>
        /// Used only as a label in the log lines that report a provisioned package's full name.
        /// </summary>
        private const string ScoutPsaProvisioned = "ScoutPsaProvisioned";

        /// <summary>
        /// One PackageManager is shared by every call on this instance.
        /// </summary>
        private PackageManager Manager { get; } = new PackageManager();

        /// <summary>
        /// Evaluated once when the instance is created, so the role is not re-checked on later
        /// calls.
        /// </summary>
        private bool IsAdmin { get; } = CheckForAdminRole();

        public AppxManager(TextWriter output)
        {
            _output = output ?? throw new ArgumentNullException(nameof(output));
        }
        
        /// <summary>
        /// Rejects a null path or missing file with ErrorBadArgs, and a non-admin process with
        /// ErrorAdminOnly, before the archive is opened. Exceptions from reading the manifest or
        /// thrown by CheckResult propagate to the caller.
        /// </summary>
        public ExitCode InstallPsa(string packageMsixPath)
        {
            if (packageMsixPath is null)
            {
                return ExitCode.ErrorBadArgs;
            }
            if (!IsAdmin)
            {
                OutputWriteLine("Admin needed to InstallPsa");
                return ExitCode.ErrorAdminOnly;
            }
            if (!File.Exists(packageMsixPath))
            {
                OutputWriteLine($"Specified PackagePath not found - '{packageMsixPath}'");
                return ExitCode.ErrorBadArgs;
            }

            // Throws InvalidOperationException when the archive has no manifest entry or Identity
            // element; nothing here catches it.
            var packageInfo = PackageInfo.GetPackageInfo(packageMsixPath);

            // Only the highest provisioned version with this exact name is compared; null means
            // none is provisioned.
            var alreadyProvisioned = FindPackageProvisioned(packageInfo.Name);
            if (!(alreadyProvisioned is null))
            {
                // Null when the manifest version does not parse. Version operators treat null as
                // lower than any version, so a null incoming version fails the update test, is
                // reported as a downgrade, and the method returns Success.
                var versionIncoming = packageInfo.TryGetVersion();
                var versionProvisioned = VersionFrom(alreadyProvisioned.Id.Version);
                
                if (versionProvisioned < versionIncoming)
                {
                    var packageFullName = alreadyProvisioned.Id.FullName;

                    OutputWriteLine($"Update detected - incoming version:{versionIncoming}. Removing old package:{packageFullName}");
                    // The removal result is only logged; a failed removal does not stop the new
                    // version from being staged.
                    var removalResult = RemovePackage(packageFullName, forAllUsers: true);
                    OutputWriteLine($"Removing old package result:{removalResult}");
                }
                else
                {
                    if (versionProvisioned > versionIncoming)
                    {
                        OutputWriteLine($"Downgrade detected - incoming version:{versionIncoming}. Skip.");
                    }

                    OutputWriteLine($"Package already provisioned. {ScoutPsaProvisioned}:'{alreadyProvisioned.Id.FullName}'");
                    // An equal or higher provisioned version counts as success with nothing
                    // changed.
                    return ExitCode.Success;
                }
            }
            
            OutputWriteLine($"Staging package... Path:'{packageMsixPath}'");

            // .Result blocks until staging finishes; a fault surfaces as an AggregateException,
            // which Main unwraps before reporting.
            var result = StagePackageAsync(packageMsixPath).Result;
            if (result != ExitCode.Success)
            {
                return result;
            }
            
            // Matches the manifest name and parsed version. A null version lets every version of
            // the name match, which can push the count above one.
            var stagedPackages = FindStagedPackagesInternal(packageInfo.Name, packageInfo.TryGetVersion()).ToList();
            // Zero matches and several matches are both failures, because the family name to
            // provision must come from exactly one package.
            if (stagedPackages.Count != 1)
            {
                OutputWriteLine($"Unable to identify staged package. Name:'{packageInfo.Name}' Version:'{packageInfo.Version}'");
                return ExitCode.ErrorFailed;
            }

            var stagedPackage = stagedPackages.Single();
            var stagedPackageFamilyName = stagedPackage.Id.FamilyName;
            OutputWriteLine($"Provisioning package... FamilyName:'{stagedPackageFamilyName}'");
            // Provisioning is keyed by family name, not full name, so it targets the whole package
            // family for all users.
            var provisionResult = ProvisionPackageAsync(stagedPackageFamilyName).Result;
            if (provisionResult == ExitCode.Success)
            {
                OutputWriteLine($"Package provisioned. {ScoutPsaProvisioned}:'{stagedPackage.Id.FullName}'");
            }
            return provisionResult;
        }

        /// <summary>
        /// Failures in either loop do not stop the remaining removals. Only the first non-success
        /// code is kept, so later failures are logged but not returned.
        /// </summary>
        public ExitCode UninstallPsa(string packageName, bool removePsaAssociation)
        {
            if (!IsAdmin)
            {
                OutputWriteLine("Admin needed to UninstallPsa");
                return ExitCode.ErrorAdminOnly;
            }

            if (removePsaAssociation)
            {
                // The dontThrow overload logs registry errors and lets the package removal still
                // run.
                var psaRemoval = RemovePsaAssociation(true);
                OutputWriteLine($"RemovePsaAssociation Result:{psaRemoval}");
            }

            // A null name falls back to the default package name.
            var effectiveName = packageName ?? ScoutPsaPackageName;
            var exitCode = ExitCode.Success;

            // Both lookups swallow their own errors, so an unreadable source yields fewer names
            // instead of an exception.
            var registeredFullNames = FindRegisteredPackageFullNames(effectiveName);
            foreach (var fullName in registeredFullNames)
            {
                var removal = RemovePackage(fullName, forAllUsers: true);
                if (removal != ExitCode.Success && exitCode == ExitCode.Success)
                {
                    exitCode = removal;
                }
            }

            var provisionedFamilyNames = FindProvisionedFamilyNames(effectiveName);
            foreach (var familyName in provisionedFamilyNames)
            {
                var deprovision = DeprovisionPackage(familyName);
                if (deprovision != ExitCode.Success && exitCode == ExitCode.Success)
                {
                    exitCode = deprovision;
                }
            }

            // Both sets empty means nothing was attempted, and the result stays Success.
            if (registeredFullNames.Count == 0 && provisionedFamilyNames.Count == 0)
            {
                OutputWriteLine($"Skip - no registered or provisioned package found. PackageName:'{effectiveName}'");
            }

            return exitCode;
        }

        /// <summary>
        /// Blank or whitespace names give ErrorBadArgs; otherwise the deployment result decides the
        /// code, and an extended error is thrown by CheckResult.
        /// </summary>
        public ExitCode RemovePackage(string packageFullName, bool forAllUsers)
        {
            if (string.IsNullOrWhiteSpace(packageFullName))
            {
                OutputWriteLine("PackageFullName is missing");
                return ExitCode.ErrorBadArgs;    
            }

            // Removal for the current user alone needs no admin check; only the all-users flag
            // requires it.
            if (forAllUsers && !IsAdmin)
            {
                OutputWriteLine("Admin needed to RemovePackage for all user");
                return ExitCode.ErrorAdminOnly;
            }
            
            OutputWriteLine($"Removing package... PackageFullName:'{packageFullName}' ForAllUsers:{forAllUsers}");
            // Example: forAllUsers true gives RemoveForAllUsers |
            // DeferRemovalWhenPackagesAreInUse, so a package in use is scheduled for removal
            // instead of failing the call.
            var allOptions = (forAllUsers ? RemovalOptions.RemoveForAllUsers : RemovalOptions.None) | RemovalOptions.DeferRemovalWhenPackagesAreInUse;
            // Blocks on the asynchronous removal; a faulted task raises an AggregateException to
            // the caller.
            var deploymentResult = Manager.RemovePackageAsync(packageFullName, allOptions).AsTask().Result;
            return CheckResult(deploymentResult, nameof(RemovePackage));
        }

        public ExitCode DeprovisionPackage(string packageFamilyName)
        {
            if (string.IsNullOrWhiteSpace(packageFamilyName))
            {
                OutputWriteLine("PackageFamilyName is missing");
                return ExitCode.ErrorBadArgs;    
            }

            if (!IsAdmin)
            {
                OutputWriteLine("Admin needed to DeprovisionPackage");
                return ExitCode.ErrorAdminOnly;
            }

            OutputWriteLine($"Deprovisioning package... PackageFamilyName:'{packageFamilyName}'");
            // Deprovisioning by family name stops the package from being installed for users who
            // sign in afterwards; existing registrations are handled separately by RemovePackage.
            var result = Manager.DeprovisionPackageForAllUsersAsync(packageFamilyName).AsTask().Result;
            return CheckResult(result, nameof(DeprovisionPackage));
        }

        /// <summary>
        /// Deletes only values under the print association key whose string data starts with the
        /// default package name, compared ordinally and case-sensitively. Non-string values read as
        /// null and are kept.
        /// </summary>
        public ExitCode RemovePsaAssociation()
        {
            if (!IsAdmin)
            {
                return ExitCode.ErrorAdminOnly;
            }

            const string regPath = @"SYSTEM\CurrentControlSet\Control\Print\PSA\Association";
            // Opened writable because matching values are deleted. A missing key counts as nothing
            // to remove and returns Success.
            using var regKey = Registry.LocalMachine.OpenSubKey(regPath, writable: true);
            if (regKey is null)
            {
                OutputWriteLine($"Skip {nameof(RemovePsaAssociation)}, registry key not exist");
                return ExitCode.Success;
            }

            // ToList reads every matching name and value before any deletion, so the key is not
            // read while it is being changed.
            var namePairs = regKey.GetValueNames().Select(n => new {name = n, value = regKey.GetValue(n) as string})
                .Where(x => x.value?.StartsWith(ScoutPsaPackageName, StringComparison.Ordinal) ?? false).ToList();
            
            OutputWriteLine($"Removing Psa Association - entry count:{namePairs.Count}");
            foreach (var namePair in namePairs)
            {
                regKey.DeleteValue(namePair.name);
                OutputWriteLine($"Psa Association removed - Id:{namePair.name} Psa:{namePair.value}");
            }
            
            return ExitCode.Success;
        }

        /// <summary>
        /// Needs no admin rights. Returns Success without registering when the lookup already finds
        /// the package, and ErrorBadArgs for a null name.
        /// </summary>
        public ExitCode RegisterPackageForCurrentUser(string packageFullName)
        {
            if (packageFullName is null)
            {
                return ExitCode.ErrorBadArgs;
            }
            var user = Environment.UserName;
            if (Manager.FindPackageForUser(string.Empty, packageFullName) != null)
            {
                OutputWriteLine($"Package already registered. User:{user} Package:{packageFullName}");
                return ExitCode.Success;
            }
            
            // Registers an already present package by full name, with no dependency packages and
            // default options.
            var result = Manager.RegisterPackageByFullNameAsync(packageFullName, Array.Empty<string>(), DeploymentOptions.None).AsTask().Result;
            return CheckResult(result, $"RegisterPackageForCurrentUser {user}");
        }
        
        /// <summary>
        /// With dontThrow false the filter does not match, and the exception propagates unchanged.
        /// </summary>
        private ExitCode RemovePsaAssociation(bool dontThrow)
        {
            try
            {
                return RemovePsaAssociation();
            }
            catch (Exception ex) when (dontThrow)
            {
                OutputWriteLine($"{nameof(RemovePsaAssociation)} exception ignored - " + ex.Message);
                return ExitCode.ErrorException;
            }
        }

        /// <summary>
        /// Returns null when nothing matches. With several matches it logs each one and returns the
        /// highest version.
        /// </summary>
        private Package FindPackageProvisioned(string name)
        {
            // This name match is ordinal and case-sensitive, while the uninstall result sets
            // ignore case.
            var foundPackages = Manager.FindProvisionedPackages().Where(x => x.Id.Name == name).ToList();
            return PickLatestVersion(foundPackages);
        }

        /// <summary>
        /// Merges the current user's packages with those found under each profile SID. The
        /// case-insensitive set means a package seen in several sources is removed only once.
        /// </summary>
        private IReadOnlyCollection<string> FindRegisteredPackageFullNames(string name)
        {
            var results = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // SafeFindPackages turns a failed lookup into an empty list, so the remaining sources
            // are still searched.
            var currentUserPackages = SafeFindPackages(() => Manager.FindPackages(), "current user");
            foreach (var package in currentUserPackages.Where(p => p.Id.Name == name))
            {
                results.Add(package.Id.FullName);
            }

            var sids = GetUserProfileSids();
            foreach (var sid in sids)
            {
                var packages = SafeFindPackages(() => Manager.FindPackagesForUser(sid), $"SID '{sid}'");
                foreach (var package in packages.Where(p => p.Id.Name == name))
                {
                    results.Add(package.Id.FullName);
                }
            }

            foreach (var fullName in results)
            {
                OutputWriteLine($"Found package registration to remove - {fullName}");
            }
            
            return results;
        }

        /// <summary>
        /// Several provisioned versions of one package share a family name, so the set usually
        /// holds at most one entry per family.
        /// </summary>
        private IReadOnlyCollection<string> FindProvisionedFamilyNames(string name)
        {
            var results = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var provisionedPackages = SafeFindPackages(() => Manager.FindProvisionedPackages(), "provisioned");
            foreach (var package in provisionedPackages.Where(p => p.Id.Name == name))
            {
                results.Add(package.Id.FamilyName);
            }

            foreach (var familyName in results)
            {
                OutputWriteLine($"Found provisioned package to deprovision - {familyName}");
            }

            return results;
        }

        /// <summary>
        /// ToList forces enumeration inside the try, so exceptions raised while iterating are
        /// caught here rather than later in the caller.
        /// </summary>
        private IEnumerable<Package> SafeFindPackages(Func<IEnumerable<Package>> find, string context)
        {
            try
            {
                return find().ToList();
            }
            catch (Exception ex)
            {
                OutputWriteLine($"FindPackages skipped for {context} - {ex.Message}");
                return Enumerable.Empty<Package>();
            }
        }

        /// <summary>
        /// Lists profile SIDs from the machine profile list; any failure is logged, and the SIDs
        /// gathered so far are returned.
        /// </summary>
        private IReadOnlyCollection<string> GetUserProfileSids()
        {
            var sids = new List<string>();
            try
            {
                using var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList");
                if (regKey is null)
                {
                    return sids;
                }

                foreach (var subKeyName in regKey.GetSubKeyNames())
                {
                    // Names ending in .bak are skipped so they are never passed on as SIDs.
                    if (subKeyName.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Only these two prefixes are kept, which leaves out the short built-in
                    // service account SIDs also listed under ProfileList.
                    if (subKeyName.StartsWith("S-1-5-21-", StringComparison.OrdinalIgnoreCase)
                        || subKeyName.StartsWith("S-1-12-1-", StringComparison.OrdinalIgnoreCase))
                    {
                        sids.Add(subKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                OutputWriteLine($"GetUserProfileSids failed - {ex.Message}");
            }

            return sids;
        }

        /// <summary>
        /// The query is lazy and runs when the caller enumerates it. It keeps packages with this
        /// name and version that at least one user has staged or installed.
        /// </summary>
        private IEnumerable<Package> FindStagedPackagesInternal(string name, Version version)
        {
            return Manager.FindPackages()
                .Where(x => x.Id.Name == name)
                .Where(x => version == null || version == VersionFrom(x.Id.Version))
                .Where(a => Manager.FindUsers(a.Id.FullName).Any(p => p.InstallState == PackageInstallState.Staged || p.InstallState == PackageInstallState.Installed));
        }

        private Package PickLatestVersion(IList<Package> packages)
        {
            if (packages.Count > 1)
            {
                var ordered = packages.OrderBy(x => VersionFrom(x.Id.Version)).ToList();
                foreach (var package in ordered)
                {
                    OutputWriteLine($"Warning - Duplicate provisioned package found: {package.Id.FullName}");
                }
                return ordered.Last();
            }

            return packages.FirstOrDefault();
        }

        private async Task<ExitCode> StagePackageAsync(string packagePath)
        {
            if (!IsAdmin)
            {
                return ExitCode.ErrorAdminOnly;
            }
            
            var options = DeploymentOptions.None;
            var packageSource = FromFilePath(packagePath);
            // Stages from a file URI with no dependency URIs and default options; the await
            // completes on the blocked caller's .Result.
            var result = await Manager.StagePackageAsync(packageSource, Enumerable.Empty<Uri>(), options).AsTask();

            return CheckResult(result, nameof(StagePackageAsync));
        }

        private async Task<ExitCode> ProvisionPackageAsync(string packageFamilyName)
        {
            if (!IsAdmin)
            {
                return ExitCode.ErrorAdminOnly;
            }
            
            var result = await Manager.ProvisionPackageForAllUsersAsync(packageFamilyName).AsTask();

            return CheckResult(result, nameof(ProvisionPackageAsync));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void OutputWriteLine(string line) => _output.WriteLine(line);

        /// <summary>
        /// Tests the process token for the built-in Administrators role. Under UAC, a process that
        /// is not elevated does not pass this test.
        /// </summary>
        private static bool CheckForAdminRole()
        {
            using var identity = WindowsIdentity.GetCurrent();
            var windowsPrincipal = new WindowsPrincipal(identity);
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        
        private static Uri FromFilePath(string filePath)
        {
            if (!Path.IsPathRooted(filePath))
            {
                filePath = Path.GetFullPath(filePath);
            }

            return new Uri(new Uri("file://"), filePath);
        }

        /// <summary>
        /// Always builds four parts. A manifest version that parses with fewer parts has Build or
        /// Revision set to -1, so 1.2 compares lower than 1.2.0.0.
        /// </summary>
        private static Version VersionFrom(PackageVersion pv) => new Version(pv.Major, pv.Minor, pv.Build, pv.Revision);

        /// <summary>
        /// An extended error is thrown, not returned, so this method only yields Success or
        /// ErrorFailed. Non-empty ErrorText alone gives ErrorFailed.
        /// </summary>
        private ExitCode CheckResult(DeploymentResult result, string operation)
        {
            if (result.ExtendedErrorCode != null)
            {
                throw result.ExtendedErrorCode;
            }
            
            if (!string.IsNullOrEmpty(result.ErrorText))
            {
                OutputWriteLine($"{operation} failed - " + result.ErrorText);
                return ExitCode.ErrorFailed;
            }
            
            OutputWriteLine($"{operation} succeeded");
            return ExitCode.Success;
        }
    }
}
