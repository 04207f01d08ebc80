// Stand-in for AssetManagement's PdlDataCollectionBackumper: the PDL page counter at a break and at the break before.
namespace ElteLix.AssetManagement.DataCollection
{
    public class PdlDataCollectionBackumper
    {
        public int PrintCounter { get; set; }
        public int PrevCounter { get; set; }
    }
}
