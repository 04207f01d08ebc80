using System;
using System.IO;
using System.IO.Compression;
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
