// Stand-in for ElteLix.Library's PluginHelper: loads every public class implementing a plug-in interface from the assemblies in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ElteLix.Library
{
    public static class PluginHelper
    {
        /// <summary>A missing folder gives an empty list; an assembly that fails to load is logged and skipped.</summary>
        public static IList<T> LoadPlugins<T>(string folder) where T : class
        {
            var plugins = new List<T>();
            if (!Directory.Exists(folder))
                return plugins;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        if (typeof(T).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                            plugins.Add((T)Activator.CreateInstance(type));
                    }
                }
                catch (Exception exception)
                {
                    Log.ReportError("[PluginHelper.LoadPlugins] Unable to load plug-ins from '{0}': {1}", file, exception.Message);
                }
            }
            return plugins;
        }
    }
}
