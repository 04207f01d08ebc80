// Stand-in for ElteLix.Library's Usable: creates a disposable, uses it and disposes it.
using System;

namespace ElteLix.Library
{
    public static class Usable
    {
        public static void Using<T>(Func<T> create, Action<T> use) where T : IDisposable
        {
            using (var item = create())
                use(item);
        }
    }
}
