/*
 * Hosts the settings UI and switches it between sample data, a print-ticket session and a welcome
 * view as App asks. Once its native handle exists it finds its Win32 owner and disables it while
 * the window is open, re-enabling it on closing only when this window did the disabling. OK
 * commits changes through the view model and closes the window, which lets App complete the
 * print-support deferral; Cancel closes without committing.
 */
using ScoutPrintSupportApp.Logging;
using ScoutPrintSupportApp.Models;
using ScoutPrintSupportApp.Native;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Windows.Graphics.Printing.PrintSupport;
using Wpf.Ui.Appearance;

namespace ScoutPrintSupportApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Replaced by InitializePrintSupportUiSession; DataContext is reset along with it so the
        /// bindings follow the new model.
        /// </summary>
        private IMainViewModel _mainViewModel;
        private IntPtr _thisHwnd;
        private IntPtr _ownerHwnd;
        /// <summary>
        /// True only when this window turned an enabled owner off, so closing never enables an
        /// owner that something else had disabled.
        /// </summary>
        private bool _ownerGotDisabled;

        public MainWindow()
        {
            InitializeComponent();

            TryApplyTheme();

            // start with designer sample data
            _mainViewModel = new DesignerSampleData();
            DataContext = _mainViewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            _thisHwnd = new WindowInteropHelper(this).EnsureHandle();
            Logger.Log($"[MainWindow.OnSourceInitialized] HWnd={_thisHwnd.ToInt32():X}");
            Diagnostics.DumpWindow(_thisHwnd, "Dumping this window...", true);

            // Determine Win32 owner and disable it for dialog modality.
            _ownerHwnd = NativeMethods.GetWindow(_thisHwnd, NativeMethods.GetWindowCmd.OWNER);
            // The owner is the handle App.ShowWindow assigned through WindowInteropHelper, or zero
            // when none is set.
            if (_ownerHwnd != IntPtr.Zero && NativeMethods.IsWindowEnabled(_ownerHwnd))
            {
                Logger.Log($"[MainWindow.OnSourceInitialized] Disabling owner:{_ownerHwnd.ToInt32():X} ...");
                NativeMethods.EnableWindow(_ownerHwnd, false);
                // Read back from the window instead of assuming EnableWindow succeeded.
                _ownerGotDisabled = !NativeMethods.IsWindowEnabled(_ownerHwnd);
                Logger.Log($"[MainWindow.OnSourceInitialized] Owner:{_ownerHwnd.ToInt32():X} GotDisabled:{_ownerGotDisabled}");
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_ownerGotDisabled)
            {
                // return dialog modality to original state
                Logger.Log($"[MainWindow.OnClosing] Enabling owner:{_ownerHwnd.ToInt32():X}");
                NativeMethods.EnableWindow(_ownerHwnd, true);
            }

            base.OnClosing(e);
        }

        internal void InitializePrintSupportUiSession(PrintSupportSettingsUISession printSupportUiSession)
        {
            Logger.LogVerbose($"[MainWindow.InitializePrintSupportUiSession]");

            // Builds the view model over a ticket holder for this session and the shared
            // feature-group builder.
            var printTicketHolder = new PrintTicketHolder(printSupportUiSession);
            _mainViewModel = new MainViewModel(printTicketHolder, PrintFeatureGroupBuilder.Instance);
            DataContext = _mainViewModel;
        }

        internal void InitializeWelcomeSession()
        {
            Logger.LogVerbose($"[MainWindow.InitializeWelcomeSession]");

            // disable features, display welcome
            WelcomeGrid.Visibility = Visibility.Visible;
            TabControl.IsEnabled = false;
            TabControl.Opacity = 0.5;
        }

        #region UX event handler

        private void TryApplyTheme()
        {
            try
            {
                ApplicationThemeManager.Apply(this);
            }
            catch (Exception ex)
            {
                Logger.Log($"[MainWindow.TryApplyTheme] Ignore exception {ex.Message}");
            }
        }

        private async void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // disable ok button while processing change
            OkButton.IsEnabled = false;
            // Clears any error from an earlier attempt before committing.
            _mainViewModel.ResetError(null, null);

            try
            {
                await _mainViewModel.CommitChangesAsync();
                Logger.Log($"[MainWindow.OnOkButtonClick] Changes committed to print ticket. Exit App.");

                OkButton.IsEnabled = true;
                // Closing raises Closed, and App.OnMainWindowClosed then completes the settings
                // deferral, ending the session.
                Close();
            }
            catch (Exception ex)
            {
                Logger.LogError($"[MainWindow.OnOkButtonClick] Failed to commit print ticket changes: {ex.Message}");
                // The window stays open, with the message and exception passed to the view model.
                _mainViewModel.ResetError("There is error updating print preference.", ex);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
