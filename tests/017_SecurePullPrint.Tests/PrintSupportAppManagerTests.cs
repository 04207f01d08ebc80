using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using SecurePullPrint.Service.Windows.Ipc;
using Xunit;

namespace SecurePullPrint.Service.Windows.Tests
{
    public class PrintSupportAppManagerTests
    {
        [Fact]
        public void ProvisionedLine_GivesThePackageAndItsAppId()
        {
            var fullName = PrintSupportAppManager.TryExtractPackageFullName("ScoutPsaProvisioned:'ScoutPrintSupportApp_1.2.3.4_x64__awwhpteb8fgjw' done");
            Assert.Equal("ScoutPrintSupportApp_1.2.3.4_x64__awwhpteb8fgjw", fullName);
            Assert.Null(PrintSupportAppManager.TryExtractPackageFullName("Result:Success"));

            var package = PrintSupportAppManager.GetPackageInfo(fullName);
            Assert.Equal(("ScoutPrintSupportApp", "1.2.3.4", "x64", "awwhpteb8fgjw"), (package.Name, package.Version, package.Arch, package.PublisherHash));
            Assert.Equal("ScoutPrintSupportApp_awwhpteb8fgjw!App", package.AppAumid);
            Assert.Equal(fullName, package.FullName);
            Assert.Null(PrintSupportAppManager.GetPackageInfo("ScoutPrintSupportApp_1.2.3.4"));

            var manager = new PrintSupportAppManager("unused", "unused");
            manager.UpdatePackageInfo(fullName);
            Assert.Equal(fullName, manager.ScoutPsaPackageInfo.FullName);
            manager.UpdatePackageInfo("not a package");
            Assert.Equal(fullName, manager.ScoutPsaPackageInfo.FullName);
        }

        [Fact]
        public void SeveralPackages_TheNewestVersionIsInstalled()
        {
            var folder = Directory.CreateTempSubdirectory("psa").FullName;
            try
            {
                foreach (var name in new[] { "ScoutPsaPackage_1.9.0.0.msix", "ScoutPsaPackage_1.10.0.0.msix", "ScoutPsaPackage_x.msix", "Other_9.0.0.0.msix" })
                {
                    File.WriteAllText(Path.Combine(folder, name), "");
                }
                Assert.Equal("ScoutPsaPackage_1.10.0.0.msix", Path.GetFileName(new PrintSupportAppManager(folder, "unused").GetPackageMsixFile()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UserAgentOutput_ArrivesOverTheAnonymousPipe()
        {
            var lines = new ConcurrentQueue<string>();
            using (var reader = new AnonymousPipeReader(lines.Enqueue))
            {
                var handle = reader.Start();
                var userAgent = Path.Combine(AppContext.BaseDirectory, "SpoolerService.UserAgent.dll");
                var startInfo = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
                foreach (var arg in new[] { userAgent, "/InstallPsa", "/PackagePath:missing.msix", "/PipeOut:" + handle })
                {
                    startInfo.ArgumentList.Add(arg);
                }
                using (var process = Process.Start(startInfo))
                {
                    var console = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal("", console); // everything went to the pipe
                }

                // The executor has exited; its last line is handed on before the wait ends.
                Assert.True(reader.WaitForOtherPartyClosed(TimeSpan.FromSeconds(20)));
                Assert.Contains(lines, l => l.StartsWith("Result:"));
            }
        }
    }
}
