// Stand-in for ElteLix.SecurePullPrint.Core.BrandingHelper (maker's library, not in the repository).
using System;
using System.Linq;
using System.Reflection;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>
    /// Brand names, read from the branding attributes (AssemblyCompanyShortcutFolderAttribute,
    /// AssemblyProductBrandAttribute) that the loaded assemblies carry.
    /// </summary>
    public static class BrandingHelper
    {
        public static string CompanyShortcutFolderName => ReadBranding("AssemblyCompanyShortcutFolderAttribute") ?? "Evritro";

        public static string ProductName => ReadBranding("AssemblyProductBrandAttribute") ?? "SecurePullPrint";

        private static string ReadBranding(string attributeName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var attribute = assembly.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.Name == attributeName);
                if (attribute != null && attribute.ConstructorArguments.Count == 1)
                {
                    return attribute.ConstructorArguments[0].Value as string;
                }
            }
            return null;
        }
    }
}
