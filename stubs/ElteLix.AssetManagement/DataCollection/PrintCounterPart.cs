// Stand-in for AssetManagement's PrintCounterPart: page-counting settings of one printer.
namespace ElteLix.AssetManagement.DataCollection
{
    public class PrintCounterPart
    {
        /// <summary>The printer (queue) name the settings are for.</summary>
        public string Name { get; set; }
        public string Command { get; set; }
        public string Type { get; set; }
        public string Driver { get; set; }
        public int PresetId { get; set; }
    }
}
