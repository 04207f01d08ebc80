using System.ComponentModel;

namespace FendeNorDriverUI.Models
{
    /// <summary>
    /// A property change that carries the value before and after.
    /// </summary>
    public class PropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        public PropertyChangedEventArgs(string propertyName, T was, T isNow)
            : base(propertyName)
        {
            Was = was;
            IsNow = isNow;
        }

        public T Was { get; }

        public T IsNow { get; }
    }
}
