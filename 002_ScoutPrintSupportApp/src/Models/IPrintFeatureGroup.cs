/*
 * A named group with an observable list of print features for display.
 */
using System.Collections.ObjectModel;

namespace ScoutPrintSupportApp.Models
{
    public interface IPrintFeatureGroup
    {
        string GroupName { get; }
        
        ObservableCollection<IPrintFeature> PrintFeatures { get; }
    }
}
