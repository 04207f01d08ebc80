// Stand-in for SecurePullPrint.TemplatePrint.TemplatePrintData (maker's library, not in the repository).
using System.Collections.Generic;

namespace SecurePullPrint.TemplatePrint
{
    /// <summary>Which template to print and the values filled into its {{placeholders}}.</summary>
    public class TemplatePrintData
    {
        public string Template { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }
}
