/*
 * Two export limits read from settings; both are zero when omitted.
 */
using System.ComponentModel;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class ExportSettings
    {
        [DefaultValue(0)]
        public int MaxEntriesToExport { get; set; }

        [DefaultValue(0)]
        public int MaxEntriesPerDirectory { get; set; }
    }

}
