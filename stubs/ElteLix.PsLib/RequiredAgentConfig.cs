// Stand-in for PsLib's RequiredAgentConfig: the component versions a site reports to the MPS backend.
using System;
using System.IO;

namespace ElteLix.PsLib
{
    public class RequiredAgentConfig
    {
        /// <summary>File holding the lowest agent version the site accepts.</summary>
        public static readonly string MinPsAgentVersionFile = Path.Combine(AppContext.BaseDirectory, "MinPsAgentVersion.txt");

        /// <summary>Takes the values of another configuration (null: none).</summary>
        public RequiredAgentConfig(object source)
        {
            if (source is RequiredAgentConfig other)
            {
                PsAgentVersion = other.PsAgentVersion;
                PrintRelease = other.PrintRelease;
                MpsApiRelease = other.MpsApiRelease;
                PageCounterRelease = other.PageCounterRelease;
                PclInjectorVersion = other.PclInjectorVersion;
            }
        }

        public string PsAgentVersion { get; set; }
        public string PrintRelease { get; set; }
        public string MpsApiRelease { get; set; }
        public string PageCounterRelease { get; set; }
        public string PclInjectorVersion { get; set; }
    }
}
