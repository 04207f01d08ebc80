// Stand-in for ElteLix.Library's ProtocolHandlerHelper: registers a URL protocol handler under HKEY_CLASSES_ROOT.
using System.IO;
using Microsoft.Win32;

namespace ElteLix.Library
{
    public static class ProtocolHandlerHelper
    {
        public const string YazamProtocolName = "yazam";

        /// <summary>Makes "name:..." URLs start folder\fileName with the URL as its argument.</summary>
        public static bool Register(string protocolName, string folder, string fileName)
        {
            var command = "\"" + Path.Combine(folder ?? string.Empty, fileName) + "\" \"%1\"";
            using (var key = Registry.ClassesRoot.CreateSubKey(protocolName))
            {
                key.SetValue(string.Empty, "URL:" + protocolName);
                key.SetValue("URL Protocol", string.Empty);
                using (var commandKey = key.CreateSubKey(@"shell\open\command"))
                    commandKey.SetValue(string.Empty, command);
            }
            return true;
        }
    }
}
