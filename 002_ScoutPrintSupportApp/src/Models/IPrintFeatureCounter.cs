/*
 * A numeric print feature whose nullable value comes with optional lower and upper bounds.
 */
using System.ComponentModel;

namespace ScoutPrintSupportApp.Models
{
    public interface IPrintFeatureCounter : IPrintFeature, INotifyPropertyChanged
    {
        int? Min { get; }
        
        int? Max { get; }
        
        int? Value { get; set; }
    }
}
