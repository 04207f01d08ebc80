// Stand-in for the maker's IPP library: finishings <-> print schema (PDD/PPD) keywords.
using System;

namespace Evritro.Printing.Ipp
{
    public static partial class IppFinishingsExtensions
    {
        /// <summary>
        /// The print schema option name of a finishing: its PascalCase name, with punch values
        /// under "HolePunch" ("punch-dual-left" is "HolePunchDualLeft").
        /// </summary>
        public static string GetPpdKeyword(this IppFinishings finishings)
        {
            var name = finishings.ToString();
            return name.StartsWith(nameof(IppFinishings.Punch), StringComparison.Ordinal) ? "Hole" + name : name;
        }

        /// <summary>
        /// Finds the member, among those the predicate accepts, whose print schema keyword matches
        /// ignoring case.
        /// </summary>
        public static bool TryGetEnumFromPddKeyword<T>(string keyword, Func<T, bool> predicate, out T value)
        {
            value = default;
            if (string.IsNullOrWhiteSpace(keyword))
                return false;

            foreach (T candidate in Enum.GetValues(typeof(T)))
            {
                if (predicate != null && !predicate(candidate))
                    continue;

                var candidateKeyword = candidate is IppFinishings f ? f.GetPpdKeyword() : candidate.ToString();
                if (string.Equals(candidateKeyword, keyword.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    value = candidate;
                    return true;
                }
            }
            return false;
        }
    }
}
