/*
 * Maps print option names to the text shown to users, using one case-insensitive table. A lookup
 * first tries a key qualified by the feature name, as in "PageMediaType#Plain", and then the bare
 * option name. The same option can therefore read differently under one feature than elsewhere.
 * Names are matched without a namespace prefix, and a name found in neither form gives null.
 */
using System.Collections.Generic;

namespace ScoutPrintSupportApp.Models
{
    internal class DisplayNameProvider : IDisplayNameProvider
    {
        /// <summary>
        /// One shared instance; the table is static, so every instance reads the same entries.
        /// </summary>
        public static IDisplayNameProvider Instance { get; } = new DisplayNameProvider();

        /// <summary>
        /// Example: ("Plain", "PageMediaType") hits "PageMediaType#Plain" and returns "Stationery".
        /// ("Plain", null) builds "#Plain", which no key matches, then misses on "Plain" and
        /// returns null. With name null, the second lookup gets a null key, which Dictionary
        /// rejects with ArgumentNullException.
        /// </summary>
        public string GetDisplayName(string name, string? featureName = null)
        {
            // first key off feature name if we can
            return Map.TryGetValue(featureName + "#" + name, out var result) || Map.TryGetValue(name, out result)
                ? result
                : null;
        }

        /// <summary>
        /// Keys are option names without prefix, either bare or written as feature#option;
        /// OrdinalIgnoreCase lets "isoa4" find "A4". A repeated key in this initializer would throw
        /// when the type is first used, so each key may appear only once.
        /// </summary>
        static readonly Dictionary<string, string> Map = new(System.StringComparer.OrdinalIgnoreCase)
        {
            // PaperKind maps to Microsoft.PrintSchema:PageMediaSize
            { "NorthAmericaLetter", "Letter" },
            { "NorthAmericaTabloid", "Tabloid" },
            { "NorthAmericaLegal", "Legal" },
            { "NorthAmericaStatement", "Statement" },
            { "NorthAmericaExecutive", "Executive" },
            { "ISOA3", "A3" },
            { "ISOA4", "A4" },
            { "ISOA5", "A5" },
            { "JISB4", "JIS B4" },
            { "JISB5", "JIS B5" },
            { "NorthAmericaNumber9Envelope", "Envelope #9" },
            { "NorthAmericaNumber10Envelope", "Envelope #10" },
            { "ISODLEnvelope", "Envelope DL" },
            { "ISOC5Envelope", "Envelope C5" },
            { "ISOB5Envelope", "Envelope B5" },
            { "NorthAmericaMonarchEnvelope", "Envelope Monarch" },
            { "JapanHagakiPostcard", "Japanese Postcard" },
            { "ISOA6", "A6" },
            { "NorthAmerica4x6", "4 x 6" },
            { "NorthAmerica5x7", "5 x 7" },
            { "NorthAmerica5x8", "5 x 8" },
            { "ArchitectureBSheet", "12 x 18" },
            { "_10.75x15.5in", "8K 273x394 mm" },
            { "_100x150mm", "100 x 150mm" },
            { "_114x162mm", "Envelope C6" },
            { "_128x182mm", "JIS B6" },
            { "_148x200mm", "Double Japanese Postcard Rotated" },
            { "_184x260mm", "16K 184x260 mm" },
            { "_195x270mm", "16K 195x270 mm" },
            { "_215x305mm", "ISO RA4" },
            { "_225x320mm", "ISO SRA4" },
            { "_260x368mm", "8K 260x368 mm" },
            { "_270x390mm", "8K 270x390 mm" },
            { "_7.75x10.75in", "16K 197x273 mm" },
            { "_8.5x13.4in", "Oficio 8.5 x 13.4" },
            { "_320x450mm", "ISO SRA3" },
            { "_305x430mm", "ISO RA3" },

            // PageDuplexType
            { "TwoSidedLongEdge", "On (Long Edge)" },
            { "TwoSidedShortEdge", "On (Short Edge)" },
            { "OneSided", "Off" },

            // Microsoft.PrintSchema:JobHolePunch 
            { "HolePunchDualLeft", "2-hole Punch Left" },
            { "HolePunchDualTop", "2-hole Punch Top" },
            { "HolePunchDualRight", "2-hole Punch Right" },
            { "HolePunchDualBottom", "2-hole Punch Bottom" },
            { "HolePunchTripleLeft", "3-hole Punch Left" },
            { "HolePunchTripleTop", "3-hole Punch Top" },
            { "HolePunchTripleRight", "3-hole Punch Right" },
            { "HolePunchTripleBottom", "3-hole Punch Bottom" },

            // Bind
            { "BindLeft", "Bind Left" },
            { "BindTop", "Bind Top" },
            { "BindRight", "Bind Right" },
            { "BindBottom", "Bind Bottom" },

            // EdgeStitch
            { "EdgeStitchLeft", "Edge Stitch Left" },
            { "EdgeStitchTop", "Edge Stitch Top" },
            { "EdgeStitchRight", "Edge Stitch Right" },
            { "EdgeStitchBottom", "Edge Stitch Bottom" },

            // Microsoft.PrintSchema:JobFold 
            { "FoldHalf", "Half Fold" },
            { "FoldLetter", "Letter Fold" },
            { "FoldParallel", "Parallel Fold" },
            { "FoldZ", "Z Fold" },
            { "FoldEngineeringZ", "Engineering Z Fold" },

            // Microsoft.PrintSchema:JobStapleAllDocument
            { "StapleTopLeft", "Staple Top Left" },
            { "StapleTopRight", "Staple Top Right" },
            { "StapleBottomLeft", "Staple Bottom Left" },
            { "StapleBottomRight", "Staple Bottom Right" },
            { "StapleDualLeft", "2 Staples on Left" },
            { "StapleDualTop", "2 Staples on Top" },
            { "StapleDualRight", "2 Staples on Right" },
            { "StapleDualBottom", "2 Staples on Bottom" },
            { "SaddleStitch", "Saddle Stitch" },

            // PageMediaType
            { "PageMediaType#AutoSelect", "Automatically Select" },
            { "PageMediaType#StationeryLetterhead", "Letterhead" },
            { "PageMediaType#Plain", "Stationery" },
            { "PageMediaType#Label", "Labels" },
            { "PageMediaType#CardStock", "Cardstock" },

            { "JobInputBin#Manual", "Manual Feed" },
            { "JobInputBin#BypassTray", "Bypass Tray" },

            { "PageOutputQuality#High", "High" },
        };
    }
}
