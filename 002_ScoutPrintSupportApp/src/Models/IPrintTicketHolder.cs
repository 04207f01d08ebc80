/*
 * Looks up print ticket features by qualified name, either as option lists or as counters, and
 * commits edited feature groups asynchronously.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ScoutPrintSupportApp.Models
{
    public interface IPrintTicketHolder
    {
        /// <summary>
        /// The display name provider is optional and defaults to null.
        /// </summary>
        PrintFeatureAsOptions GetFeatureAsOptions(string qualifiedName, IDisplayNameProvider displayNameProvider = null);

        PrintFeatureAsCounter GetFeatureAsCounter(string qualifiedName);

        Task CommitChangesAsync(IEnumerable<IPrintFeatureGroup> featureGroups);
    }
}
