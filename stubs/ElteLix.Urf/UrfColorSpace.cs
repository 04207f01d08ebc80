// Stand-in for the maker's URF writer: colour spaces, valued as in the URF page header.
namespace ElteLix.Urf
{
    public enum UrfColorSpace : byte
    {
        /// <summary>8-bit sGray.</summary>
        Luminance = 0,
        /// <summary>24-bit sRGB.</summary>
        sRGB = 1
    }
}
