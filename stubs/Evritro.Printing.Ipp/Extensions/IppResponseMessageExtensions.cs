// Stand-in for the maker's IPP library: response helpers.
using System.Collections.Generic;
using System.Linq;
using Evritro.Printing.Ipp.Message;

namespace Evritro.Printing.Ipp.Extensions
{
    public static class IppResponseMessageExtensions
    {
        /// <summary>
        /// The "status-message" and "detailed-status-message" texts of the operation group; none for
        /// a null response.
        /// </summary>
        public static IEnumerable<string> GetStatusMessages(this IppResponseMessage response)
        {
            if (response?.Attributes == null)
                return Enumerable.Empty<string>();

            return response.Attributes
                .Where(a => a.GroupTag == IppAttributeTag.Operation && (a.Name == "status-message" || a.Name == "detailed-status-message"))
                .SelectMany(a => a.Values.Select(v => v.ToString()))
                .ToList();
        }
    }
}
