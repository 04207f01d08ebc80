/*
 * Common shape of a print setting: internal and display names, enabled and changed flags, and
 * change notification.
 */
using System.ComponentModel;

namespace ScoutPrintSupportApp.Models
{
    public interface IPrintFeature : INotifyPropertyChanged
    {
        string Name { get; }

        string DisplayName { get; }

        bool IsEnabled { get; }

        bool IsChanged { get; }
    }
}
