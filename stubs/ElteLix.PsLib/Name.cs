// Stand-in for PsLib's Name: where the agent's program files are.
using System;

namespace ElteLix.PsLib
{
    public static class Name
    {
        public static string DllPath() => AppContext.BaseDirectory;
    }
}
