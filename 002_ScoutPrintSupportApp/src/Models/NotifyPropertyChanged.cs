/*
 * Base for bindable models: SetField stores a new value, sets IsChanged and raises PropertyChanged
 * with the calling property's name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScoutPrintSupportApp.Models
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a flag that indicates if the data was updated from back end.
        /// </summary>
        public bool IsChanged { get; protected set; }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return early, so no event fires and IsChanged stays as it was; nothing
            // here ever clears IsChanged.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            IsChanged = true;
            OnPropertyChanged(propertyName);
        }
    }
}
