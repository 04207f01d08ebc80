// Stand-in for PsLib's PsResources: resource files of the agent, "a,b" naming Resources\a\b next to the program.
using System;
using System.IO;
using System.Linq;

namespace ElteLix.PsLib
{
    public class PsResources
    {
        public string PathOf(string name, Utilities.EpfLocations location) =>
            Path.Combine(new[] { AppContext.BaseDirectory, "Resources" }.Concat(name.Split(',')).ToArray());
    }
}
