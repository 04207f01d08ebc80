using System;
using System.Linq;
using System.ServiceProcess;
using ElteLix.SecurePullPrint.Core;

namespace ElteLix.SecurePullPrint.Service.Host
{
    public static class Program
    {
        /// <summary>
        /// Runs as the Windows service; with --console (or from an interactive session) in the console until Enter.
        /// --uninstall removes the secure queues and the print support app.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                if (args.Contains("--uninstall", StringComparer.OrdinalIgnoreCase))
                {
                    ProviderLoader.Load(ProviderLoader.ProvidersFolder);
                    ServiceLocator.Printers.RemoveQueues();
                    ServiceLocator.PrintSupportApp.TryUninstallPsaApp();
                    return 0;
                }

                using (var service = new SecurePullPrintService())
                {
                    if (!args.Contains("--console", StringComparer.OrdinalIgnoreCase) && !Environment.UserInteractive)
                    {
                        ServiceBase.Run(service);
                        return 0;
                    }

                    service.StartService();
                    Console.WriteLine($"{SecurePullPrintService.Name} is running. Press Enter to stop.");
                    Console.ReadLine();
                    service.StopService();
                    return 0;
                }
            }
            catch (Exception x)
            {
                Logger.LogError(x, "[Program.Main]");
                Console.Error.WriteLine(x);
                return 1;
            }
        }
    }
}
