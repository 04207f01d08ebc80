namespace ScoutPrintSupportApp.Models
{
    /// <summary>
    /// Represents a counter type from print feature option.
    /// </summary>
    public class PrintFeatureAsCounter
    {
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="selected">The selected value.</param>
        public PrintFeatureAsCounter(int? min, int? max, int? selected)
        {
            // Each bound is null when the ticket gives no limit; the constructor does not check
            // that Selected lies between them.
            Min = min;
            Max = max;
            Selected = selected;
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        public int? Min { get; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public int? Max { get; }

        /// <summary>
        /// Gets the selected value.
        /// </summary>
        public int? Selected { get; }
    }
}
