/*
 * Base for a printer preference option that carries a fixed, non-null name, an enabled flag that
 * starts true, and change notification. Setting the flag raises a typed change event carrying the
 * previous and new values, and the name doubles as the localization key.
 */
using System;
using System.ComponentModel;
using FendeNorDriverUI.Localization;

namespace FendeNorDriverUI.Models
{
    public abstract class PrinterPreference : INotifyPropertyChanged, ILocalizationKey
    {
        private bool _isEnabled;

        public abstract string DisplayName { get; }

        protected PrinterPreference(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            // This goes through the setter, but no handler can be subscribed yet, so no event is
            // raised.
            IsEnabled = true;
        }

        public string Name { get; }

        public bool IsEnabled
        {
            get => _isEnabled;

            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled), !_isEnabled, _isEnabled);
            }
        }

        public virtual string LocalizationKey
        {
            get => Name;
            // The key always equals Name, so assigning it throws NotSupportedException.
            set => throw new NotSupportedException();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(string propertyName, T was, T isNow)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs<T>(propertyName, was, isNow));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
