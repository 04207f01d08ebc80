// Stand-in for PsLib's ExceptionThrower: a scope in which expected failures are not logged as warnings.
using System;
using System.Threading;

namespace ElteLix.PsLib
{
    public static class ExceptionThrower
    {
        static readonly AsyncLocal<int> suppressed = new AsyncLocal<int>();

        public static IDisposable SuppressWarnings()
        {
            suppressed.Value++;
            return new Scope();
        }

        sealed class Scope : IDisposable
        {
            bool disposed;

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                suppressed.Value--;
            }
        }
    }
}
