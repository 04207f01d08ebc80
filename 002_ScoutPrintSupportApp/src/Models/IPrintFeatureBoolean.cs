/*
 * A print feature holding a nullable true or false value, plus an underlying option name.
 */
using System.ComponentModel;

namespace ScoutPrintSupportApp.Models
{
    public interface IPrintFeatureBoolean : IPrintFeature, INotifyPropertyChanged
    {
        bool? Value { get; set; }

        string GetUnderlyingOptionName();
    }
}
