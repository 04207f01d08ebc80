// Stand-in for the clientless agent's IdentityUtil: binding redirects, i.e. a request for any version of an assembly
// gets the one that is loaded or that lies next to the program.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace ElteLix.PrintAgent.Util
{
    public static class IdentityUtil
    {
        static int added;

        public static void AddAssemblyRedirectBinding()
        {
            if (System.Threading.Interlocked.Exchange(ref added, 1) == 1)
                return;
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase));
                if (loaded != null)
                    return loaded;
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };
        }
    }
}
