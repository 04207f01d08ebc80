using System.Xml.Linq;
using FendeNor.Library.Helpers.PrintTicket;

namespace FendeNor.Library.Helpers.Extensions
{
    public static class IppAttributePropertyExtensions
    {
        /// <summary>
        /// The custom Feature element as IppXml reads it back: group, name, type and value attributes.
        /// </summary>
        public static string ToXml(this IppAttributeProperty property, string ns)
        {
            return new XElement(XName.Get("Feature", ns),
                new XAttribute("group", property.IppGroup),
                new XAttribute("name", property.IppName ?? ""),
                new XAttribute("type", property.IppType),
                new XAttribute("value", property.IppValue ?? "")).ToString(SaveOptions.DisableFormatting);
        }
    }
}
