/*
 * Code-behind for a WPF user control whose only logic loads its XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeNorDriverUI.Controls {

    public partial class PrinterPreferenceGroupControl : UserControl {
        public PrinterPreferenceGroupControl() {
            InitializeComponent();
        }
    }
}
