/*
 * Installs, updates and saves printer drivers and queues, running each change inside
 * DoActionWithMutex so these operations do not overlap on the machine. Driver and queue objects
 * come from the factory, built from an unzipped package, a JSON config or installed state. Queue
 * paths first check that the queue is absent or present, reject manifests above major version 1,
 * look up the installed driver's type, adapt the port with FixQueuePort and call Install. Config
 * paths then write user preferences and, for V4 drivers, property bags. List and lookup methods
 * skip the mutex.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using Evritro.Mps.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    public class PrnInstaller: IPrnInstaller
    {
        /// <summary>
        /// Highest manifest major version accepted; only Major is compared, so version 1.5.0 passes
        /// and 2.0.0 throws NotSupportedException.
        /// </summary>
        private const int MaximumDriverManifestCanHandle = 1; 
        private const int MaximumQueueManifestCanHandle = 1; 
        private readonly IPrnFactory _prnFactory;

        /// <summary>
        /// Without an injected factory, a default PrnFactory builds drivers and queues.
        /// </summary>
        public PrnInstaller(IPrnFactory? prnFactory = null)
        {
            _prnFactory = prnFactory ?? new PrnFactory();
        }

        public void InstallDriver(string packagePath)
        {
            DoActionWithMutex($"InstallDriver packagePath '{packagePath}'", () =>
            {
                // The unzipped folder is deleted in finally after the import, whether the import
                // succeeds or throws.
                var driverPackageUnzippedPath = Helper.Unzip(packagePath);
                try
                {
                    // The manifest must sit at PackageManifest.json in the package root.
                    var driver = _prnFactory.FromConfigPath($"{driverPackageUnzippedPath}/PackageManifest.json") ?? throw new Exception("Value cannot be null");
                    if (driver.ManifestVersion.Major > MaximumDriverManifestCanHandle) throw new NotSupportedException($"Driver package version {driver.ManifestVersion} is newer than maximum version this library can handle ({MaximumDriverManifestCanHandle})");
                    Logger.Log($"[{nameof(PrnInstaller)}.{nameof(InstallDriver)}] Install driver '{driver.Name}'");
                    driver.Import(driverPackageUnzippedPath);
                }
                finally
                {
                    Helper.RunActionNoThrow(() => Directory.Delete(driverPackageUnzippedPath, true));
                }
            });
        }

        public void SaveDriver(string driverName, string? outputPath)
        {
            DoActionWithMutex($"SaveDriver outputPath '{outputPath}'", () =>
            {
                var driver = _prnFactory.FromSystemInstalledDrivers(driverName) ?? throw new Exception($"Driver '{driverName}' cannot be found");
                // With no outputPath, the zip goes to the current directory and is named after the
                // sanitized driver name; the parent folder is created when absent before Export
                // runs.
                outputPath ??= Path.Combine(Environment.CurrentDirectory, $"{Helper.SanitizeFileName(driver.Name)}.zip");

                // GetDirectoryName yields null for a root path such as C:\, which ends the call
                // with an exception.
                var driverPackageExportingDirectory = Path.GetDirectoryName(outputPath) ?? throw new Exception($"[{nameof(PrnInstaller)}.{nameof(SaveDriver)}] Cannot find parent folder of '{outputPath}'");
                if (!Directory.Exists(driverPackageExportingDirectory)) Directory.CreateDirectory(driverPackageExportingDirectory);
                driver.Export(outputPath);
                Logger.Log($"[{nameof(PrnInstaller)}.{nameof(SaveDriver)}] Saved driver to '{outputPath}'");
            });
        }

        public void InstallQueue(string queueName, PortSpec portSpec, string driverName)
        {
            DoActionWithMutex($"InstallQueue '{queueName}' portSpec '{portSpec}' driverName '{driverName}'", () =>
            {
                // The name must be new, compared ignoring case: installing Office fails while
                // OFFICE exists.
                if (Queue.ListQueues().Any(p => p.Equals(queueName, StringComparison.OrdinalIgnoreCase))) throw new Exception($"'{queueName}' exists");
                var driver = _prnFactory.FromSystemInstalledDrivers(driverName) ?? throw new Exception($"The driver '{driverName}' of '{queueName}' isn't installed");

                // The port is adapted to the driver's type, so a V4 driver asked for
                // SecureDeliveryPort gets NUL: instead.
                var queue = _prnFactory.CreateDefaultQueue(queueName, FixQueuePort(driver.Type, portSpec), driverName) ?? throw new Exception("Value cannot be null");
                queue.Install();
            });
        }

        public void InstallQueueWithConfig(string queueName, string configPath, PortSpec portSpec)
        {
            DoActionWithMutex($"InstallQueueWithConfig '{queueName}' configPath '{configPath}' portSpec '{portSpec}'", () =>
            {
                if (Queue.ListQueues().Any(p => p.Equals(queueName, StringComparison.OrdinalIgnoreCase))) throw new Exception($"'{queueName}' exists");

                var queue = _prnFactory.FromConfigPath(queueName, configPath) ?? throw new Exception("Value cannot be null");
                if (queue.ManifestVersion.Major > MaximumQueueManifestCanHandle) throw new NotSupportedException($"Queue config version {queue.ManifestVersion} is newer than maximum version this library can handle ({MaximumQueueManifestCanHandle})");

                // The driver named in the config must be installed; its type decides the port fix
                // and whether property bags are written.
                var driver = _prnFactory.FromSystemInstalledDrivers(queue.DriverName) ?? throw new Exception($"The driver '{queue.DriverName}' of '{queue.Name}' isn't installed");
                queue.SetPortSpec(FixQueuePort(driver.Type, portSpec));
                queue.Install();
                // Preferences and property bags are written only after Install has created or
                // updated the queue.
                queue.SetAllUsersPreferences();
                if (driver.Type == DriverType.V4) queue.ExportAllUsersPropertyBags();
            });
        }

        public void UpdateQueueWithConfig(string queueName, string configPath, PortSpec? portSpec = null)
        {
            DoActionWithMutex($"UpdateQueueWithConfig '{queueName}' configPath '{configPath}' portSpec '{portSpec}'", () =>
            {
                if (!Queue.ListQueues().Any(p => p.Equals(queueName, StringComparison.OrdinalIgnoreCase))) throw new Exception($"Queue '{queueName}' cannot be found");

                var queue = _prnFactory.FromConfigPath(queueName, configPath) ?? throw new Exception("Value cannot be null");
                if (queue.ManifestVersion.Major > MaximumQueueManifestCanHandle) throw new NotSupportedException($"Queue config version {queue.ManifestVersion} is newer than maximum version this library can handle ({MaximumQueueManifestCanHandle})");

                var driver = _prnFactory.FromSystemInstalledDrivers(queue.DriverName) ?? throw new Exception($"The driver '{queue.DriverName}' of '{queue.Name}' isn't installed");
                // With no port given, the installed queue's port name replaces the placeholder the
                // saved config carries, keeping the port in use; SetPortName also resets the
                // TCP/IP port data, so Install creates no TCP port for it.
                if (portSpec == null)
                {
                    var installedQueue = WinspoolPrinter.GetQueue(queueName);
                    // Retain IP address in any case since security printing gate way can be update without notice
                    queue.SetPortName(installedQueue.PrinterInfo2.pPortName);
                }
                else
                {
                    queue.SetPortSpec(FixQueuePort(driver.Type, portSpec));
                }
                queue.Install();
                queue.SetAllUsersPreferences();
                if (driver.Type == DriverType.V4) queue.ExportAllUsersPropertyBags();
            });
        }

        public void UpdateQueue(string queueName, PortSpec? portSpec = null, string? driverName = null)
        {
            DoActionWithMutex($"UpdateQueue '{queueName}' portSpec '{portSpec}' driverName '{driverName}'", () =>
            {
                if (!Queue.ListQueues().Any(p => p.Equals(queueName, StringComparison.OrdinalIgnoreCase))) throw new Exception($"Queue '{queueName}' cannot be found");

                // Starts from the installed queue, not a config, so only a given driver or port
                // changes and the rest stays as installed.
                var queue = _prnFactory.FromSystemInstalledQueues(queueName) ?? throw new Exception("Valid cannot be null");
                // SetDriver changes only the printer info's driver name; the port fix below still
                // looks up queue.DriverName.
                if (driverName != null) queue.SetDriver(driverName);
                if (portSpec != null)
                {
                    var driver = _prnFactory.FromSystemInstalledDrivers(queue.DriverName) ?? throw new Exception($"The driver '{queue.DriverName}' of '{queue.Name}' isn't installed");
                    queue.SetPortSpec(FixQueuePort(driver.Type, portSpec));
                }
                queue.Install();
            });
        }

        public void SaveQueueConfig(string queueName, string? outputPath, string userAccountName)
        {
            DoActionWithMutex($"SaveQueueConfig '{queueName}' outputPath '{outputPath}'", () =>
            {
                // The account name is resolved to a SID, which is used to read that user's
                // preference blobs and property bags.
                if (userAccountName == null) throw new ArgumentNullException(nameof(userAccountName));
                var queue = _prnFactory.FromSystemInstalledQueues(queueName) ?? throw new Exception($"Queue '{queueName}' cannot be found");
                outputPath ??= Path.Combine(Environment.CurrentDirectory, Helper.SanitizeFileName(queueName) + ".json");
                var queueConfigExportingDirectory = Path.GetDirectoryName(outputPath) ?? throw new Exception($"[{nameof(PrnInstaller)}.{nameof(SaveQueueConfig)}] Cannot find parent folder of '{outputPath}'");
                if (!Directory.Exists(queueConfigExportingDirectory)) Directory.CreateDirectory(queueConfigExportingDirectory);
                var userAccount = WinspoolReg.GetUserSid(userAccountName);
                queue.GetUserPreferences(userAccount);
                // Property bags are captured only when an installed driver with exactly this name,
                // compared case-sensitively, reports type "V4"; with no match they are skipped.
                var driver = Driver.ListDrivers().FirstOrDefault(d => d.Name == queue.DriverName);
                if (driver?.Type == "V4") queue.ImportPropertyBagsValue(userAccount);
                // SaveConfig replaces the host, IP and port names in the file with a placeholder.
                queue.SaveConfig(outputPath);
                Logger.Log($"[{nameof(PrnInstaller)}.{nameof(SaveQueueConfig)}] Saved queue config to '{outputPath}'");
            });
        }

        public void ClearQueueUserPreferences(string queueName)
        {
            DoActionWithMutex($"ClearQueueUserPreferences '{queueName}'", () => { UserPreferences.Clear(queueName); });
        }

        public IEnumerable<DriverInfo> ListDrivers()
        {
            return Driver.ListDrivers();
        }

        public IEnumerable<string> ListQueues()
        {
            return Queue.ListQueues();
        }

        public string GetQueueDriverName(string queueName)
        {
            return Queue.GetQueue(queueName).DriverName;
        }

        /// <summary>
        /// The Global\ prefix places the named mutex in the machine-wide namespace, so every
        /// process using this name shares one lock. The mutex is created unowned, waited on for up
        /// to 10 minutes and released only when this call owns it; a timeout throws
        /// TimeoutException without running the action.
        /// </summary>
        private void DoActionWithMutex(string description, Action action)
        {
            Logger.Log($"[{nameof(PrnInstaller)}.{nameof(DoActionWithMutex)}] {description}");
            using var mutex = new Mutex(false, @"Global\PrnInstaller-77D85856-5649-409E-9FFD-3FCE941CFFE6");
            var mutexAcquired = false;
            try
            {
                mutexAcquired = mutex.WaitOne(TimeSpan.FromMinutes(10));
                if (mutexAcquired)
                {
                    Logger.Log($"[{nameof(PrnInstaller)}.{nameof(DoActionWithMutex)}] Acquired mutex");
                    action();
                }
                else
                {
                    Logger.LogError($"[{nameof(PrnInstaller)}.{nameof(DoActionWithMutex)}] Did not receive a signal to start action after '{10}'");
                    throw new TimeoutException($"[{nameof(PrnInstaller)}.{nameof(DoActionWithMutex)}] Did not receive a signal to start action '{description}' after '{10}' minutes");
                }
            }
            catch (AbandonedMutexException)
            {
                // WaitOne throws this when a previous holder ended without releasing, yet the
                // mutex is then owned by this thread; marking it acquired lets finally release it.
                // The action is not run, so the caller must retry.
                Logger.LogError($"[{nameof(PrnInstaller)}.{nameof(DoActionWithMutex)}] Abandoned mutex is detected, user needs to retry the action");
                mutexAcquired = true;
                throw;
            }
            finally
            {
                if (mutexAcquired) mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Only a V4 driver with the port name SecureDeliveryPort, matched case-sensitively, is
        /// rewritten to the port name NUL:; addresses, other names and other driver types return
        /// the same PortSpec.
        /// </summary>
        internal static PortSpec FixQueuePort(DriverType driverType, PortSpec portSpec)
        {
            return driverType == DriverType.V4 && portSpec.IsPortName && portSpec.Value == "SecureDeliveryPort" ? new PortSpec("NUL:", portSpec.IsPortName) : portSpec;
        }
    }
}
