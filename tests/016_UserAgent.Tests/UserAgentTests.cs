using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using Xunit;

namespace SecurePullPrint.UserAgent.Tests
{
    public sealed class UserAgentTests : IDisposable
    {
        private readonly string _temp = Directory.CreateTempSubdirectory("useragent-").FullName;

        public void Dispose() => Directory.Delete(_temp, true);

        [Fact]
        public void PackageInfoReadsTheIdentityFromThePackageManifest()
        {
            var msix = MakePackage("AppxManifest.xml",
                "<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\">" +
                "<Identity Name=\"ScoutPrintSupportApp\" Publisher=\"CN=Evritro\" Version=\"1.2.3.0\" ProcessorArchitecture=\"x64\" />" +
                "</Package>");

            var info = PackageInfo.GetPackageInfo(msix);

            Assert.Equal("ScoutPrintSupportApp", info.Name);
            Assert.Equal("CN=Evritro", info.Publisher);
            Assert.Equal("x64", info.ProcessorArchitecture);
            Assert.Equal(new Version(1, 2, 3, 0), info.TryGetVersion());
        }

        [Fact]
        public void PackageInfoRefusesPackagesWithoutManifestOrIdentity()
        {
            var noManifest = MakePackage("readme.txt", "text");
            Assert.Contains("AppxManifest.xml", Assert.Throws<InvalidOperationException>(() => PackageInfo.GetPackageInfo(noManifest)).Message);

            var noIdentity = MakePackage("AppxManifest.xml", "<Package />");
            Assert.Contains("Identity", Assert.Throws<InvalidOperationException>(() => PackageInfo.GetPackageInfo(noIdentity)).Message);

            var badVersion = MakePackage("AppxManifest.xml", "<Package><Identity Name=\"X\" Version=\"latest\" /></Package>");
            Assert.Null(PackageInfo.GetPackageInfo(badVersion).TryGetVersion());
        }

        [Fact]
        public void MainWritesItsOutputAndResultToTheAnonymousPipe()
        {
            using var server = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SpoolerService.UserAgent.dll"));
            start.ArgumentList.Add("/RemovePsaAssociation");
            start.ArgumentList.Add("/PipeOut:" + server.GetClientHandleAsString());

            using var process = Process.Start(start)!;
            server.DisposeLocalCopyOfClientHandle();
            var lines = new List<string>();
            using (var reader = new StreamReader(server))
            {
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine()) lines.Add(line);
            }
            var console = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "the user agent did not exit");

            // Without Windows the command fails; on Windows without admin rights it is refused. Either way the
            // last pipe line names the exit code, and nothing goes to the console.
            var result = lines[^1];
            Assert.StartsWith("Result:", result);
            Assert.Equal((int)Enum.Parse<ExitCode>(result.Substring("Result:".Length)), process.ExitCode);
            Assert.NotEqual(0, process.ExitCode);
            Assert.Equal("", console);
        }

        [Fact]
        public void WriterFallsBackWhenThePipeCannotBeOpened()
        {
            var fallback = new StringWriter();

            using (var writer = new Ipc.AnonymousPipeWriter("not-a-handle", fallback))
            {
                Assert.False(writer.PipeCreated);
                writer.WriteLine("Result:Success");
            }

            Assert.Equal("Result:Success" + Environment.NewLine, fallback.ToString());
        }

        private string MakePackage(string entryName, string content)
        {
            var path = Path.Combine(_temp, Guid.NewGuid() + ".msix");
            using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
            using var writer = new StreamWriter(archive.CreateEntry(entryName).Open());
            writer.Write(content);
            return path;
        }
    }
}
