// Stand-in for ElteLix.Library's DevMode: the DEVMODE members of a print job.
namespace ElteLix.Library
{
    public class DevMode
    {
        public DevModeFields Fields { get; set; }
        public short Orientation { get; set; }
        public short PaperSize { get; set; }
        public short PaperLength { get; set; }
        public short PaperWidth { get; set; }
        public short Scale { get; set; }
        public short Copies { get; set; }
        public short DefaultSource { get; set; }
        public short PrintQuality { get; set; }
        public short Color { get; set; }
        public short Duplex { get; set; }
        public short YResolution { get; set; }
        public short TrueTypeOption { get; set; }
        public short Collate { get; set; }
        public string FormName { get; set; }
        public int MediaType { get; set; }
    }
}
