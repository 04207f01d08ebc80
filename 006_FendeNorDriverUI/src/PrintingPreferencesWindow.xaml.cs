using System.Collections.Generic;
using System.Windows;
using FendeNorDriverUI.Models;

namespace FendeNorDriverUI
{
    /// <summary>
    /// The printing-preferences dialog over the preference groups of one ticket.
    /// </summary>
    public partial class PrintingPreferencesWindow : Window
    {
        public PrintingPreferencesWindow(string queueName, IReadOnlyList<PrinterPreferenceGroup> groups)
        {
            InitializeComponent();
            Title = string.IsNullOrEmpty(queueName) ? "Printing Preferences" : $"{queueName} Printing Preferences";
            DataContext = groups;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
