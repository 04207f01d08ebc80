using System;
using System.Text;
using System.Globalization;
using System.Reflection;

namespace ScoutPrintSupportApp.Logging
{
    /// <summary>
    /// Custom formatter that formats a exception for display in the log.
    /// </summary>
    public sealed class ExceptionFormatter : ICustomFormatter
    {
        /// <summary>
        /// Format of a text separator.
        /// </summary>
        private const string TextSeparator = "=============================================";

        /// <summary>
        /// Formats the specified arguments using a format string.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="arg">The object to format.</param>
        /// <param name="formatProvider">An <see cref="IFormatProvider"/> that supplies information about the format.</param>
        /// <returns>The formatted string</returns>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Null throws, but any other non-exception object gives an empty string.
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            // Make sure we can format this object. Otherwise, return empty string.
            Exception exception = arg as Exception;
            if (exception == null)
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder();
            int exceptionLevel = 1;

            result.AppendFormat("Exception...");

            // Walks the InnerException chain, numbering each level from 1 so nested causes can be
            // told apart.
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                result.AppendFormat(
                    "{0}{0}{1}) Exception Information{0}{2}",
                    Environment.NewLine,
                    exceptionLevel.ToString(formatProvider),
                    TextSeparator);

                result.AppendFormat("{0}Exception Type: {1}", Environment.NewLine, ex.GetType().FullName);

                foreach (var propertyInfo in ex.GetType().GetProperties())
                {
                    string propertyName = propertyInfo.Name;

                    // These properties are skipped: the inner exception is printed as its own
                    // level, and the stack trace has its own section.
                    if (propertyName != nameof(Exception.InnerException) &&
                        propertyName != nameof(Exception.StackTrace) &&
                        propertyName != nameof(Exception.TargetSite) &&
                        propertyName != "DataDictionaryMessage" && // this is used internaly in VS. Odd things happens on failure.
                        propertyName != "Data") // causes an empty dictionary to be output every time due to the DataDictionaryMessage issue
                    {
                        // A getter that throws here escapes Format; FormatExceptionNoThrow catches
                        // that case.
                        var propertyValue = propertyInfo.GetValue(ex, null);

                        result.AppendFormat(
                            "{0}{1}: {2}",
                            Environment.NewLine,
                            propertyName,
                            propertyValue == null ? "NULL" : propertyValue);
                    }
                }

                // get stack trace
                if (ex.StackTrace != null)
                {
                    result.AppendFormat("{0}{0}StackTrace Information{0}{1}", Environment.NewLine, TextSeparator);
                    result.AppendFormat("{0}{1}", Environment.NewLine, ex.StackTrace);
                }

                exceptionLevel++;
            }

            result.AppendFormat(CultureInfo.CurrentCulture, "{0}", Environment.NewLine);

            return result.ToString();
        }

        public string FormatExceptionNoThrow(Exception exception)
        {
            try
            {
                return this.Format(string.Empty, exception, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Fallback text used when Format itself throws; a null exception would throw again
                // here.
                return "Exception..." + Environment.NewLine +
                    "  - Cannot format the exception '" + exception.GetType().Name + "' with error " + ex.Message
                    +Environment.NewLine +
                    "  - Original Exception: " + exception.Message;
            }
        }
    }
}
