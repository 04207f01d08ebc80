// Stand-in for PsLib's logging extensions: the text of a value as it goes into a log.
using System;

namespace ElteLix.PsLib
{
    public static class ObjectExtensions
    {
        /// <summary>An exception gives its type, message, stack and inner exceptions; null gives "(null)".</summary>
        public static string ToLoggableString(this object value)
        {
            if (value == null)
                return "(null)";
            return value is Exception exception ? exception.ToString() : value.ToString();
        }

        /// <summary>The value formatted with the invariant culture; null gives "(null)".</summary>
        public static string ToStringInvariant(this object value) =>
            value == null ? "(null)" : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The value's text for logs that must not carry secrets: its type and its ToString, which such types keep free of secrets.</summary>
        public static string ToSafeString(this object value) =>
            value == null ? "(null)" : value.GetType().Name + ": " + value;
    }
}
