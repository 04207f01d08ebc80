// Stand-in for the maker's FendeNor printer installer (FendeNorInstallCustomAction) and the Windows spooler behind it: keeps the installed driver and printers in one state file under the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FendeNor.Install.Printer
{
    public class FendeNorInstaller
    {
        private const string DriverName = "Evritro IPP FendeNor Driver";
        private static readonly string StatePath = Path.Combine(Path.GetTempPath(), "FendeNor.Install.Printer.state.json");

        private readonly Action<string> _log;

        public FendeNorInstaller(Action<string> log)
        {
            _log = log ?? (_ => { });
        }

        /// <summary>
        /// Installs the driver from a folder holding its INF file.
        /// </summary>
        public bool InstallFendeNorDriver(string driverSourceDirectory)
        {
            if (!Directory.Exists(driverSourceDirectory))
            {
                _log($"Driver folder '{driverSourceDirectory}' does not exist.");
                return false;
            }

            var inf = Directory.GetFiles(driverSourceDirectory, "*.inf").FirstOrDefault();
            if (inf == null)
            {
                _log($"No driver INF file in '{driverSourceDirectory}'.");
                return false;
            }

            var state = Load();
            state.DriverInf = Path.GetFullPath(inf);
            Save(state);
            _log($"Installed '{DriverName}' from '{state.DriverInf}'.");
            return true;
        }

        /// <summary>
        /// Adds a printer on the FendeNor driver that prints to the destination; the driver must be installed and the name unused.
        /// </summary>
        public bool AddFendeNorPrinter(string name, string outputDevice)
        {
            var state = Load();
            if (state.DriverInf == null)
            {
                _log($"'{DriverName}' is not installed.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                _log("No printer name given.");
                return false;
            }

            if (state.Printers.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                _log($"Printer '{name}' already exists.");
                return false;
            }

            state.Printers.Add(name);
            state.Destinations[name] = outputDevice;
            Save(state);
            _log($"Added printer '{name}' on '{DriverName}', printing to '{outputDevice}'.");
            return true;
        }

        /// <summary>
        /// Deletes every printer on the FendeNor driver.
        /// </summary>
        public bool DeleteFendeNorPrinters()
        {
            var state = Load();
            if (state.Printers.Count == 0)
            {
                _log("No FendeNor printers to delete.");
                return true;
            }

            foreach (var printer in state.Printers)
            {
                _log($"Deleted printer '{printer}'.");
            }

            state.Printers.Clear();
            state.Destinations.Clear();
            Save(state);
            return true;
        }

        private static State Load()
        {
            return File.Exists(StatePath)
                ? JsonSerializer.Deserialize<State>(File.ReadAllText(StatePath)) ?? new State()
                : new State();
        }

        private static void Save(State state)
        {
            File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
        }

        private class State
        {
            public string DriverInf { get; set; }
            public List<string> Printers { get; set; } = new List<string>();
            public Dictionary<string, string> Destinations { get; set; } = new Dictionary<string, string>();
        }
    }
}
