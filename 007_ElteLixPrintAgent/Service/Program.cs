namespace ElteLix.PrintAgent.Service
{
    using System;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;

    /// <summary>
    /// The agent's start: the Windows service named <see cref="Branding.PrintAgentServiceName"/>; started with
    /// "--console" (or from a console) it runs until Enter or Ctrl+C.
    /// </summary>
    public sealed class PrintAgentService : ServiceBase
    {
        readonly string[] arguments;

        public PrintAgentService(string[] arguments)
        {
            this.arguments = arguments;
            ServiceName = Branding.PrintAgentServiceName;
        }

        protected override void OnStart(string[] args) => Start(args.Length > 0 ? args : arguments);

        protected override void OnStop() => Stop();

        public static int Main(string[] args)
        {
            if (!args.Contains("--console") && !Environment.UserInteractive)
            {
                Run(new PrintAgentService(args));
                return 0;
            }

            Start(args);
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("{0} is running. Press Enter or Ctrl+C to stop.", Branding.PrintAgentServiceName);
                new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
                stop.Wait();
            }
            Stop();
            return 0;
        }

        /// <summary>
        /// Builds the settings bag from the setup INI file and "name=value" arguments (a VDI image gets the
        /// recording bag), then initializes and starts the agent.
        /// </summary>
        static void Start(string[] args)
        {
            var settings = LocalConfig.Instance.IsVdiImage() ? new VdiKeyValueLogger() : new SettingsBag();
            settings.ReadIniFile(LocalConfig.Instance.SetupIniFile);
            foreach (var argument in args.Where(argument => argument.Contains('=')))
            {
                var at = argument.IndexOf('=');
                settings[argument.Substring(0, at).TrimStart('-', '/')] = argument.Substring(at + 1);
            }

            PrintAgentController.Initialize(settings);
            PrintAgentController.Start();
            PrintAgentController.LifetimeEvents.OnServiceStarting();
        }

        static void Stop()
        {
            PrintAgentController.LifetimeEvents.OnServiceStopping();
            PrintAgentController.Stop();
        }
    }
}
