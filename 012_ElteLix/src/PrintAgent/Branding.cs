namespace ElteLix.PrintAgent
{
    public static class Branding
    {
        /// <summary>
        /// Whatever text follows this label is appended directly, so any non-empty value needs its
        /// own trailing space.
        /// </summary>
        public const string PoweredByLabel = ""; // must end with a space

        // sample printer
        public const string PrintAgentServiceName = "ElteLix Print Scout Service";

        public const string CompanyName = "Evritro";

        // sample printer
        public const string SecureReleaseFeature = "Secure Release";
        public const string SecureReleaseFeatureShort = "Secure Release";

        // spooler
        public const string SpoolerServiceName = "Secure Spooler Service";
        public const string SpoolerServiceDisplayName = @"ElteLix Print Scout Spooler Service";

        // sample printer
        public const string FendeNorerName = @"Evritro Secure Printer";
        public const string FendeNorerDriverName = "Hp-pcl6-8.2";
        public const string FendeNorerPrintProcessorName = "hpcpp180";

        // windows application
        public const string SecureReleaseApp = @"Evritro Secure Release";

        public const string EvritroPdfDriverName = @"Evritro IPP FendeNor Driver";

        // AIO
        public const string MacFendeNorerName = "EvritroFendeNorer"; // "Evritro Secure Printer"
        /// <summary>
        /// Kept short because a longer port name is truncated by the kiosk, as the existing comment
        /// notes.
        /// </summary>
        public const string FendeNorIppPortName = @"EvritroIPPFendeNorPort"; // "Evritro IPP FendeNor Port" gets truncated by the kiosk to "Evritro IPP FendeNor P"

        public const string DesktopAppName = "Evritro Print";
    }
}
