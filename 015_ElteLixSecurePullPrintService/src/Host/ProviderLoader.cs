using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service.OsSpecific;

namespace ElteLix.SecurePullPrint.Service.Host
{
    /// <summary>
    /// Loads the OS providers from the providers folder beside the service (Providers\ScoutServices) and hands
    /// them to the ServiceLocator. A provider assembly is one that references the service; its dependencies are
    /// resolved from the same folder.
    /// </summary>
    public static class ProviderLoader
    {
        public static string ProvidersFolder => Path.Combine(AppContext.BaseDirectory, "Providers", "ScoutServices");

        public static void Load(string folder)
        {
            var types = ProviderTypes(folder);
            ServiceLocator.Registry = Create<IRegistry>(types);
            ServiceLocator.Users = Create<IUsers>(types);
            ServiceLocator.Printers = Create<IPrinters>(types);
            ServiceLocator.UserScopeStorage = Create<IUserScopeStorage>(types);
            ServiceLocator.PrintSupportApp = Create<IPrintSupportAppManager>(types);
            ServiceLocator.Renderer = Create<IRenderer>(types, Path.Combine(CoreConfiguration.SpoolerServiceAppDataFolder, "TemplateOverrides"), BrandingHelper.ProductName);
        }

        private static List<Type> ProviderTypes(string folder)
        {
            var serviceAssembly = typeof(ServiceLocator).Assembly.GetName().Name;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            var types = new List<Type>();
            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                AssemblyName name;
                try
                {
                    name = AssemblyName.GetAssemblyName(file);
                }
                catch (BadImageFormatException)
                {
                    continue; // native library
                }
                if (loaded.Contains(name.Name))
                {
                    continue;
                }

                var assembly = Assembly.LoadFrom(file);
                if (assembly.GetReferencedAssemblies().Any(r => r.Name == serviceAssembly))
                {
                    Logger.Log($"[ProviderLoader] Providers from '{file}'.");
                    types.AddRange(assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract));
                }
            }
            return types;
        }

        /// <summary>The provider's shared Instance when it has one, else a new one.</summary>
        private static T Create<T>(List<Type> types, params object[] args) where T : class
        {
            var type = types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t))
                       ?? throw new InvalidOperationException($"No {typeof(T).Name} provider found in '{ProvidersFolder}'.");
            var instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as T
                           ?? (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            Logger.Log($"[ProviderLoader] {typeof(T).Name}: {type.FullName}");
            return instance;
        }
    }
}
