/*
 * Starts the WPF print-support settings app and picks its mode from package identity and
 * activation. Without identity it registers the manifest beside the exe, and the window keeps its
 * sample data. With identity it reads the activation args and either binds the window to a
 * print-support settings session, holding that session's deferral, or shows the welcome view.
 * ShowWindow opens the window as a modal dialog over the owner taken from the activation, or falls
 * back to a stand-alone window. HandleExit completes the deferral once, whether window close, app
 * exit or an unhandled dispatcher exception comes first.
 */
using Microsoft.Win32;
using ScoutPrintSupportApp.Extensions;
using ScoutPrintSupportApp.Logging;
using ScoutPrintSupportApp.Native;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ScoutPrintSupportApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Deferral taken on print-support settings activation; it stays pending while the window
        /// is open, and HandleExit completes it and leaves the field null.
        /// </summary>
        private Windows.Foundation.Deferral _psSettingsDeferral;
        /// <summary>
        /// Owner handle read from the activation args; IntPtr.Zero for other activations or when
        /// reading it failed, which makes ShowWindow skip the modal path.
        /// </summary>
        private IntPtr _ownerWindowHwnd;
        /// <summary>
        /// Kept so the stand-alone fallback in ShowWindow can clear the owner it assigned before
        /// ShowDialog failed.
        /// </summary>
        private WindowInteropHelper _windowInteropHelper;

        /// <summary>
        /// Null or empty when the process runs without package identity; OnStartup then registers
        /// the package instead of reading activation args.
        /// </summary>
        public string AppIdentity { get; } = NativeMethods.TryGetAppIdentity();

        public App()
        {
            Logger.InitializeDefaultLogging("ScoutPsa", true, true);

            // Unhandled UI-thread exceptions go to OnDispatcherUnhandledException, which completes
            // the deferral and ends the app.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Log($"[App.OnStartup] ProcessId:{Process.GetCurrentProcess().Id} AppId:{AppIdentity}");

            base.OnStartup(e);

            // The window is created before the activation branch so each branch can set up its
            // view model; the Closed handler completes the deferral as soon as the window closes.
            var mainWindow = new MainWindow();
            mainWindow.Closed += OnMainWindowClosed;
            MainWindow = mainWindow;

            if (string.IsNullOrEmpty(AppIdentity))
            {
                // Called without awaiting, so the window is shown while registration is still
                // running, with the sample data set by the MainWindow constructor.
                RegisterPackage();
            }
            else
            {
                // Every activation kind other than print-support settings ends in the welcome
                // view.
                var activatedArgs = global::Windows.ApplicationModel.AppInstance.GetActivatedEventArgs();
                Logger.Log($"[App.OnStartup] ActivationKind:{activatedArgs.Kind}, PreviousExecutionState:{activatedArgs.PreviousExecutionState}");

                switch (activatedArgs)
                {
                    case Windows.Graphics.Printing.PrintSupport.PrintSupportSettingsActivatedEventArgs psSettingsArgs:
                        // Taken before any UI work so the settings session stays open until
                        // HandleExit completes it.
                        _psSettingsDeferral = psSettingsArgs.GetDeferral();
                        _ownerWindowHwnd = TryGetOwnerHwnd(psSettingsArgs);
                        Logger.Log($"[App.OnStartup] PrintSupportSettingsActivatedEventArgs OwnerWindow={_ownerWindowHwnd}");
                        mainWindow.InitializePrintSupportUiSession(psSettingsArgs.Session);

                        Diagnostics.DumpSession(psSettingsArgs.Session);
                        Diagnostics.DumpWindow(_ownerWindowHwnd, "Dumping owner window ...", noThrow: true);
                        break;

                    case Windows.ApplicationModel.Activation.LaunchActivatedEventArgs launchArgs:
                        Logger.Log($"[App.OnStartup] LaunchActivatedEventArgs, args='{launchArgs.Arguments}'");
                        mainWindow.InitializeWelcomeSession();
                        break;

                    case Windows.ApplicationModel.Activation.ProtocolActivatedEventArgs protoArgs:
                        Logger.Log($"[App.OnStartup] ProtocolActivatedEventArgs, uri='{protoArgs.Uri}'");
                        mainWindow.InitializeWelcomeSession();
                        break;

                    default:
                        mainWindow.InitializeWelcomeSession();
                        break;
                }
            }

            // Runs for every path; with a usable owner this blocks in ShowDialog until the window
            // closes.
            ShowWindow(mainWindow);
        }

        /// <summary>
        /// Registers the package manifest that ships beside the exe, so that Windows can start this app with package
        /// identity for print-support activations; this unpackaged run shows the sample data.
        /// </summary>
        private async void RegisterPackage()
        {
            var manifestPath = System.IO.Path.Combine(AppContext.BaseDirectory, "AppxManifest.xml");
            Logger.Log($"[App.RegisterPackage] Registering '{manifestPath}' ...");

            try
            {
                var result = await new global::Windows.Management.Deployment.PackageManager()
                    .RegisterPackageAsync(new Uri(manifestPath), null, global::Windows.Management.Deployment.DeploymentOptions.DevelopmentMode);
                Logger.Log($"[App.RegisterPackage] Registered: {result.IsRegistered} {result.ErrorText}");
            }
            catch (Exception ex)
            {
                Logger.LogError($"[App.RegisterPackage] Failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Tries a modal dialog over the owner handle first; when there is no owner or ShowDialog
        /// throws a Win32Exception, the window is shown modeless instead, and an exception from
        /// that Show shuts the app down.
        /// </summary>
        private void ShowWindow(Window mainWindow)
        {
            var ownerHwnd = _ownerWindowHwnd;

            if (ownerHwnd != IntPtr.Zero)
            {
                var ownerEnabled = NativeMethods.IsWindowEnabled(ownerHwnd);
                var ownerVisible = NativeMethods.IsWindowVisible(ownerHwnd);
                var ownerClass = NativeMethods.TryGetWindowClassName(ownerHwnd);

                Logger.Log($"[App.ShowWindow] ShowDialog to owner windows:{ownerHwnd.ToInt32():X}, owner: Enabled={ownerEnabled} Visible={ownerVisible} Class={ownerClass}");

                try
                {
                    // For an owner whose class name is StubWindow32 the dialog is also made
                    // topmost and given a taskbar button.
                    if (string.Equals(ownerClass, "StubWindow32", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Log("[App.ShowWindow] Owner StubWindow32 detected. Setting Topmost and ShowInTaskbar...");
                        mainWindow.Topmost = true;
                        mainWindow.ShowInTaskbar = true;
                    }

                    // The owner is set through the interop helper because it is a native handle,
                    // not a WPF Window.
                    _windowInteropHelper = new WindowInteropHelper(mainWindow) { Owner = ownerHwnd };
                    mainWindow.ShowDialog();
                    // ShowDialog returns only after the window closes, so the stand-alone code
                    // below is skipped.
                    return;
                }
                catch (Win32Exception ex)
                {
                    // ShowDialog failed, likely due to invalid window Owner.
                    // However, to avoid breaking the app, we will continue to show the window as stand-alone.
                    Logger.LogError($"[App.ShowWindow] ShowDialog failed - {ex.Message}.");
                }
                finally
                {
                    // Runs after the dialog closes and also after a failed ShowDialog, and brings
                    // the owner to the front only if it was visible when first checked.
                    if (ownerVisible)
                    {
                        NativeMethods.SetForegroundWindow(ownerHwnd);
                    }
                }
            }

            Logger.Log("[App.ShowWindow] Show as stand-alone app.");

            try
            {
                // stand-alone mode, so generate normal window experience.
                mainWindow.ShowInTaskbar = true;
                mainWindow.Topmost = !Debugger.IsAttached; // so it doesn't cover the dialog we're debugging cascaded from.

                // Only set when ShowDialog was tried and failed; clearing it lets Show open the
                // window with no owner.
                if (_windowInteropHelper != null)
                {
                    _windowInteropHelper.Owner = IntPtr.Zero;
                }

                mainWindow.Show();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"[App.ShowWindow] Shutdown. Exception on Show(): {ex.Message}");
                // Shutdown raises the Exit event, so OnExit still completes any pending deferral.
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Log($"[App.OnExit]");
            HandleExit();
            base.OnExit(e);
        }

        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            Logger.Log($"[App.OnMainWindowClosed]");
            HandleExit();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            Logger.LogError($"[App.OnDispatcherUnhandledException] Exception: {args.Exception}");
            // Marking the exception handled keeps WPF from ending the process itself, so the app
            // closes through Shutdown and OnExit.
            args.Handled = true;
            HandleExit();
            Shutdown();
        }

        /// <summary>
        /// Called from window close, app exit and the unhandled-exception handler, often more than
        /// once in a run. Interlocked.Exchange takes the deferral and stores null in one step, so
        /// only the first caller completes it: for example Closed completes it, and the later
        /// OnExit finds null and returns.
        /// </summary>
        private void HandleExit()
        {
            // ensure UWP is released to notify UI session is done
            var deferral = Interlocked.Exchange(ref _psSettingsDeferral, default);
            if (deferral == null)
            {
                return;
            }

            Logger.Log($"[App.HandleExit] Complete deferral to notify print setting session done.");
            deferral.Complete();
        }

        private static IntPtr TryGetOwnerHwnd(Windows.Graphics.Printing.PrintSupport.PrintSupportSettingsActivatedEventArgs pssa)
        {
            try
            {
                // OwnerWindowId.Value is the ulong window id turned into a handle; any exception
                // is logged and yields IntPtr.Zero, so the window opens stand-alone.
                return new IntPtr((long)pssa.OwnerWindowId.Value);
            }
            catch (Exception ex)
            {
                Logger.LogError($"[App.TryGetOwnerHwnd] Exception: {ex.Message}");
            }

            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Logging-only helpers; DumpWindow and TryDumpOwner call each other, logging a window and then
    /// its owner one level deeper each step.
    /// </summary>
    internal static class Diagnostics
    {
        public static void DumpSession(Windows.Graphics.Printing.PrintSupport.PrintSupportSettingsUISession session)
        {
            var printer = session.SessionInfo.Printer;
            Logger.Log($"[Diagnostics.DumpSession] Launch Kind:{session.LaunchKind}, Printer:'{printer.PrinterName}', Kind:{printer.DeviceKind}");

            if (session.LaunchKind == Windows.Graphics.Printing.PrintSupport.SettingsLaunchKind.JobPrintTicket)
            {
                Logger.Log($"[Diagnostics.DumpSession] Document Title:{session.DocumentTitle}");
            }
        }

        /// <summary>
        /// The exception filter catches only when noThrow is true; otherwise errors from the
        /// recursive dump reach the caller.
        /// </summary>
        public static void DumpWindow(IntPtr hWnd, string description, bool noThrow)
        {
            Logger.LogVerbose($"[Diagnostics.DumpWindow] {description}");

            try
            {
                DumpWindow(hWnd, 0);
            }
            catch (Exception ex) when (noThrow)
            {
                Logger.LogError($"[Diagnostics.DumpWindow] Exception: {ex.Message}");
            }
        }

        public static void DumpWindow(IntPtr hWnd, int level)
        {
            int processId;
            // A zero thread id signals failure; the method returns early, so neither the process
            // nor the owner chain is dumped.
            var threadId = NativeMethods.GetWindowThreadProcessId(hWnd, out processId);
            if (threadId == 0)
            {
                Logger.LogError($"{Indent(level)}[Diagnostics.DumpWindow] GetWindowThreadProcessId failed: {new Win32Exception().Message}");
                return;
            }

            Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] Window:{hWnd.ToInt32():X} Process:{processId} Thread:{threadId} WindowTitle:{NativeMethods.TryGetWindowText(hWnd)}");

            // cbSize must hold the structure size before GetWindowInfo is called, as that Win32
            // API requires.
            var wi = new NativeMethods.WINDOWINFO { cbSize = Marshal.SizeOf(typeof(NativeMethods.WINDOWINFO)) };
            if (!NativeMethods.GetWindowInfo(hWnd, ref wi))
            {
                Logger.LogError($"{Indent(level)}[Diagnostics.DumpWindow] Failed: {new Win32Exception().Message}");
            }
            else
            {
                var (topOwner, topDisabled) = NativeMethods.GetTopOwnerWindow(hWnd);

                Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] WindowRect      : {wi.rcWindow}");
                Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] WindowClass     : {NativeMethods.TryGetWindowClassName(hWnd)}");
                Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] WindowEnabled   : {NativeMethods.IsWindowEnabled(hWnd)}");
                Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] WindowVisible   : {NativeMethods.IsWindowVisible(hWnd)}");
                Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] Styles          : {((NativeMethods.WindowStyles)wi.dwStyle).DumpKnownFlags()}");
                Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] StylesEx        : {((NativeMethods.WindowStylesEx)wi.dwExStyle).DumpKnownFlags()}");
                Logger.LogVerbose($"{Indent(level)}[Diagnostics.DumpWindow] Top level parent: hWnd={topOwner.ToInt32():X} disabled={topDisabled}");
            }

            // Process and owner dumps still run when GetWindowInfo failed.
            TryDumpProcess(processId, level);

            TryDumpOwner(hWnd, level + 1);
        }

        public static void TryDumpOwner(IntPtr hWnd, int level)
        {
            // sane limit
            if (level > 10)
            {
                Logger.Log($"{Indent(level)}[Diagnostics.TryDumpOwner] Force stop on level > 10.");
                return;
            }

            try
            {
                var hwndOwner = NativeMethods.GetWindow(hWnd, NativeMethods.GetWindowCmd.OWNER);

                // A window reported as its own owner would recurse without end, so it counts as
                // having no owner.
                if (hwndOwner == IntPtr.Zero || hwndOwner == hWnd)
                {
                    Logger.Log($"{Indent(level)}[Diagnostics.TryDumpOwner] No owner found for {hWnd.ToInt32():X}");
                    return;
                }

                Logger.Log($"{Indent(level)}[Diagnostics.TryDumpOwner] Dumping owner {hwndOwner.ToInt32():X} of {hWnd.ToInt32():X}. level={level}...");

                DumpWindow(hwndOwner, level);
            }
            catch (Exception ex)
            {
                Logger.LogError($"{Indent(level)}[Diagnostics.TryDumpOwner] {ex.Message}...");
            }
        }

        public static void TryDumpProcess(int processId, int level)
        {
            try
            {
                var process = Process.GetProcessById(processId);
                // Reading MainModule of another process can throw when it cannot be opened; the
                // catch logs that and the owner dump still follows.
                Logger.LogVerbose($"{Indent(level)}[Diagnostics.TryDumpProcess] Id:{processId} Name:'{process.ProcessName}' MainWindowTitle:{process.MainWindowTitle} MainModule:'{process.MainModule?.FileName}'");
            }
            catch (Exception ex)
            {
                Logger.LogError($"{Indent(level)}[Diagnostics.TryDumpProcess] {ex.Message}");
            }
        }

        /// <summary>
        /// Two spaces per level, e.g. level 3 gives six spaces, so each owner's lines sit indented
        /// under the window it owns.
        /// </summary>
        private static string Indent(int level) => level == 0 ? string.Empty : string.Empty.PadRight(level * 2);
    }
}
