// Stand-in for the maker's IPP library: a resolution value (units 3 = dots per inch, 4 = dots per cm).
namespace Evritro.Printing.Ipp.Attribute.Value
{
    public class Resolution : IppAttributeValue
    {
        public Resolution(int crossFeed, int feed, byte units) : base(IppAttributeTag.Resolution)
        {
            CrossFeed = crossFeed;
            Feed = feed;
            Units = units;
        }

        public int CrossFeed { get; }
        public int Feed { get; }
        public byte Units { get; }

        public override string ToString() => $"{CrossFeed}x{Feed}{(Units == 3 ? "dpi" : "dpcm")}";
    }
}
