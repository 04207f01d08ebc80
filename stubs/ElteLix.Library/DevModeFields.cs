// Stand-in for ElteLix.Library's DevModeFields: the DEVMODE dmFields bits (the callers test the single bits by value).
using System;

namespace ElteLix.Library
{
    [Flags]
    public enum DevModeFields
    {
        None = 0,
    }
}
