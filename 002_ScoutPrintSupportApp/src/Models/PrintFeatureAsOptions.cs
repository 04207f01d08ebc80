using System.Collections.Generic;

namespace ScoutPrintSupportApp.Models
{
    /// <summary>
    /// Represents a print option collection from a print feature container.
    /// </summary>
    public class PrintFeatureAsOptions
    {
        /// <param name="options">The available options.</param>
        /// <param name="selected">The selected options.</param>
        public PrintFeatureAsOptions(IReadOnlyCollection<IPrintOption> options, IPrintOption selected)
        {
            // SelectedOption may be null, or may be absent from AvailableOptions; nothing here
            // checks either.
            AvailableOptions = options;
            SelectedOption = selected;
        }

        /// <summary>
        /// Gets the available options.
        /// </summary>
        public IReadOnlyCollection<IPrintOption> AvailableOptions { get; }

        /// <summary>
        /// Gets the selected option for this feature.
        /// </summary>
        public IPrintOption SelectedOption { get; }
    }
}
