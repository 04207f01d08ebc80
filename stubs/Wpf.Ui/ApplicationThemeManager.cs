// Stand-in for the WPF-UI library's theme manager (the WPF-UI package is not served): applies the system theme colours.
using System.Windows;

namespace Wpf.Ui.Appearance
{
    public static class ApplicationThemeManager
    {
        /// <summary>
        /// Gives the element the system window and text colours, as the light/dark theme of the system would.
        /// </summary>
        public static void Apply(FrameworkElement frameworkElement)
        {
            frameworkElement.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, SystemColors.WindowBrushKey);
            frameworkElement.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, SystemColors.WindowTextBrushKey);
        }
    }
}
