using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using FendeNorDriverUI.Models;
using FendeNorDriverUI.PrinterExtensionLibrary;
using Microsoft.Win32;
using Serilog;

namespace FendeNorDriverUI
{
    /// <summary>
    /// The printer extension: listens for the driver's events and shows the printing preferences when asked.
    /// </summary>
    public class App : Application
    {
        private const int HRESULT_ERROR_CANCELLED = unchecked((int)0x800704C7);

        [STAThread]
        public static int Main()
        {
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Debug().CreateLogger();

            var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            using var events = new PrinterExtensionEventSource(ReadPrinterDriverId());
            events.OnDriverEvent += (sender, args) => app.Dispatcher.BeginInvoke(() => app.OnDriverEvent(args));
            return app.Run();
        }

        /// <summary>
        /// The printer driver whose events this extension handles, from the extension's settings key.
        /// </summary>
        private static Guid ReadPrinterDriverId()
        {
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using var subKey = root.OpenSubKey("SOFTWARE\\ElteLix\\Print\\PrinterExtension");
            return Guid.TryParse(subKey?.GetValue("PrinterDriverId") as string, out var id) ? id : Guid.Empty;
        }

        private async Task OnDriverEvent(PrinterExtensionEventArgs args)
        {
            Log.Logger.WithCallContext().Information("Driver event {Reason} from {Application}", args.ReasonId, args.SourceApplication);
            if (args.ReasonId != PrinterExtensionReason.PrintPreferences)
            {
                return;
            }

            try
            {
                var ticket = args.Ticket;
                var groups = PrinterPreferences.Groups(ticket.CreatePrinterPreferences());
                var window = new PrintingPreferencesWindow(args.Queue?.Name, groups);
                if (args.WindowModal && args.WindowParent != IntPtr.Zero)
                {
                    new WindowInteropHelper(window).Owner = args.WindowParent;
                }

                if (window.ShowDialog() == true)
                {
                    var hresult = await ticket.CommitAsync();
                    if (hresult < 0)
                    {
                        args.Request.Cancel(hresult, "The print ticket could not be committed.");
                    }
                    else
                    {
                        args.Request.Complete();
                    }
                }
                else
                {
                    args.Request.Cancel(HRESULT_ERROR_CANCELLED, "The printing preferences were cancelled.");
                }
            }
            catch (Exception ex)
            {
                Log.Logger.WithCallContext().Error(ex, "Printing preferences failed");
                args.Request.Cancel(ex.HResult, ex.Message);
            }
            finally
            {
                Shutdown();
            }
        }
    }
}
