/*
 * Holds compile-time string constants for the names the agent uses for its services, printer,
 * driver, print processor, port and apps. Because they are const, any assembly that references
 * them copies the values in when it is built, so a change here reaches such assemblies only after
 * they are rebuilt.
 */
namespace ElteLix.PrintAgent
{
    public static class Branding
    {
        public const string PoweredByLabel = "";

        public const string PrintAgentServiceName = "ElteLix Print Scout Service";
        public const string CompanyName = "Evritro";
        public const string SecureReleaseFeature = "Secure Release";
        public const string SecureReleaseFeatureShort = "Secure Release";

        public const string SpoolerServiceName = "Secure Spooler Service";
        public const string SpoolerServiceDisplayName = "ElteLix Print Scout Spooler Service";

        public const string FendeNorerName = "Evritro Secure Printer";
        /// <summary>
        /// The driver and print-processor names are separate constants, so either can change
        /// without altering the printer name.
        /// </summary>
        public const string FendeNorerDriverName = "Hp-pcl6-8.2";
        public const string FendeNorerPrintProcessorName = "hpcpp180";
        public const string SecureReleaseApp = "Evritro Secure Release";
        public const string EvritroPdfDriverName = "Evritro IPP FendeNor Driver";
        public const string MacFendeNorerName = "EvritroFendeNorer";
        public const string FendeNorIppPortName = "EvritroIPPFendeNorPort";

        /// <summary>
        /// Evaluated at compile time, giving "Evritro Print".
        /// </summary>
        public const string DesktopAppName = CompanyName + " Print";
    }
}
