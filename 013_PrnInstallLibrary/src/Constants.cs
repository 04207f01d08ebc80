/*
 * Holds string constants for print environment names and the driver package manifest file name,
 * plus the Win32 insufficient-buffer error code.
 */
namespace PrnInstallLibrary
{
    public class Constants
    {
        public const string Windows_NT_x86 = "Windows NT x86";
        public const string Windows_x64 = "Windows x64";
        public const string DriverPackageManifestName = "PackageManifest.json";

        public const int ERROR_INSUFFICIENT_BUFFER = 122;
    }
}
