/*
 * A print feature whose value is picked from a read-only set of options, exposing the option
 * currently selected.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ScoutPrintSupportApp.Models
{
    public interface IPrintFeatureOptions : IPrintFeature, INotifyPropertyChanged
    {
        IReadOnlyCollection<IPrintOption> PrintOptions { get; }
        IPrintOption SelectedOption { get; set; }
    }
}
