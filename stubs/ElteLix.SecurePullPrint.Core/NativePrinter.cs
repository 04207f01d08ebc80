// Stand-in for ElteLix.SecurePullPrint.Core.NativePrinter (maker's library, not in the repository): stands in for
// the Windows spooler (winspool printers, ports, monitors, printer registry tags), keeping its state in one file
// under the temp folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Core
{
    public static class NativePrinter
    {
        private const int ErrorInvalidPrinterName = 0x0709;

        /// <summary>The fields of PRINTER_INFO_2 that callers read.</summary>
        public class PRINTER_INFO_2
        {
            public string pPrinterName { get; set; }
            public string pPortName { get; set; }
            public string pDriverName { get; set; }
            public string pComment { get; set; }
            public string pDatatype { get; set; }
            public string pPrintProcessor { get; set; }
            public PrinterPortType PortType { get; set; }
            public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] DevMode { get; set; }
        }

        public class AdaptivePort
        {
            public string PortName { get; set; }
            public string DeviceUrl { get; set; }
        }

        public class SpoolerState
        {
            public List<PRINTER_INFO_2> Printers { get; set; } = new List<PRINTER_INFO_2>();
            public List<string> LocalPorts { get; set; } = new List<string>();
            public List<AdaptivePort> AdaptivePorts { get; set; } = new List<AdaptivePort>();
            public Dictionary<string, string> PortMonitors { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public List<string> Drivers { get; set; } = new List<string>();
        }

        private static readonly object LockObj = new object();

        public static string StateFile { get; set; } = Path.Combine(Path.GetTempPath(), "SecurePullPrint.Spooler.json");

        public static IEnumerable<string> GetLocalPrinterDriverNames() => Read(s => s.Drivers.Union(s.Printers.Select(p => p.pDriverName).Where(d => d != null), StringComparer.OrdinalIgnoreCase).ToList());

        public static IEnumerable<PRINTER_INFO_2> GetLocalPrinters() => Read(s => s.Printers.ToList());

        public static IEnumerable<string> ListPrinters() => Read(s => s.Printers.Select(p => p.pPrinterName).ToList());

        public static bool PrinterExists(string name) => FindPrintersNamed(name).Any();

        public static IEnumerable<string> FindPrintersNamed(string name) => Find(p => Same(p.pPrinterName, name));

        public static IEnumerable<string> FindPrintersUsingPort(string portName) => Find(p => Same(p.pPortName, portName));

        public static IEnumerable<string> FindPrintersUsingDriver(string driverName) => Find(p => Same(p.pDriverName, driverName));

        /// <summary>Printers whose registry key holds the tag; with a value given, only those whose tag has that value.</summary>
        public static IEnumerable<string> FindPrintersUsingFendeNorTag(string regKey, string tag, string value) =>
            Find(p => p.Tags.TryGetValue(TagKey(regKey, tag), out var v) && (value == null || v == value));

        /// <summary>The adaptive (IPP) port of the printer, or null when it prints to another port.</summary>
        public static string TryDetectAdaptivePort(string printerName) => Read(s =>
        {
            var port = s.Printers.FirstOrDefault(p => Same(p.pPrinterName, printerName))?.pPortName;
            return s.AdaptivePorts.FirstOrDefault(a => Same(a.PortName, port))?.PortName;
        });

        public static IEnumerable<AdaptivePort> ListAdaptivePort() => Read(s => s.AdaptivePorts.ToList());

        public static bool DeleteAdaptivePort(string portName) => Write(s => s.AdaptivePorts.RemoveAll(a => Same(a.PortName, portName)) > 0);

        public static void AddLocalPort(string portName) => Write(s =>
        {
            if (!s.LocalPorts.Contains(portName, StringComparer.OrdinalIgnoreCase)) s.LocalPorts.Add(portName);
            return true;
        });

        public static void DeleteLocalPort(string portName) => Write(s =>
        {
            if (s.Printers.Any(p => Same(p.pPortName, portName))) throw new Win32Exception(0x0005, $"Port '{portName}' is in use.");
            return s.LocalPorts.RemoveAll(p => Same(p, portName)) > 0;
        });

        public static void AddPortMonitor(string monitorName, string dllPath) => Write(s => s.PortMonitors[monitorName] = dllPath);

        public static void DeletePortMonitor(string monitorName) => Write(s => s.PortMonitors.Remove(monitorName));

        /// <summary>Adds a printer; false when a printer of that name exists.</summary>
        public static bool AddPrinter(string name, PrinterPortType portType, string portName, string driverName, string dataType, string printProcessor, string comment) => Write(s =>
        {
            if (s.Printers.Any(p => Same(p.pPrinterName, name))) return false;
            s.Printers.Add(new PRINTER_INFO_2 { pPrinterName = name, PortType = portType, pPortName = portName, pDriverName = driverName, pDatatype = dataType, pPrintProcessor = printProcessor, pComment = comment });
            return true;
        });

        /// <summary>Adds an IPP printer for the URL on a new adaptive port; the spooler names it after the URL's last segment.</summary>
        public static (string Name, string Port) AddIppPrinter(string ippUrl) => Write(s =>
        {
            var baseName = new Uri(ippUrl).Segments.Last().Trim('/');
            var name = baseName;
            for (var i = 2; s.Printers.Any(p => Same(p.pPrinterName, name)); i++) name = $"{baseName} ({i})";
            var port = "IPP_" + Guid.NewGuid().ToString("N");
            s.AdaptivePorts.Add(new AdaptivePort { PortName = port, DeviceUrl = ippUrl });
            s.Printers.Add(new PRINTER_INFO_2 { pPrinterName = name, PortType = PrinterPortType.Ipp, pPortName = port, pDriverName = "Microsoft IPP Class Driver" });
            return (name, port);
        });

        public static void RenamePrinter(string oldName, string newName) => Write(s =>
        {
            if (s.Printers.Any(p => Same(p.pPrinterName, newName) && !Same(p.pPrinterName, oldName))) throw new Win32Exception(0x0709, $"Printer '{newName}' exists.");
            return Printer(s, oldName).pPrinterName = newName;
        });

        /// <summary>Deletes a printer, and with deletePort its adaptive or local port.</summary>
        public static void DeletePrinter(string name, bool deletePort) => Write(s =>
        {
            var printer = Printer(s, name);
            s.Printers.Remove(printer);
            if (deletePort && !s.Printers.Any(p => Same(p.pPortName, printer.pPortName)))
            {
                s.AdaptivePorts.RemoveAll(a => Same(a.PortName, printer.pPortName));
                s.LocalPorts.RemoveAll(p => Same(p, printer.pPortName));
            }
            return true;
        });

        public static void SetPrinterTag(string printerName, string regKey, string tag, string value) => Write(s => Printer(s, printerName).Tags[TagKey(regKey, tag)] = value);

        public static string GetPrinterTag(string printerName, string regKey, string tag) => Read(s =>
        {
            var printer = s.Printers.FirstOrDefault(p => Same(p.pPrinterName, printerName));
            return printer != null && printer.Tags.TryGetValue(TagKey(regKey, tag), out var value) ? value : null;
        });

        /// <summary>Sets the printer's default DEVMODE (per-user DEVMODE is not kept).</summary>
        public static void SetDevmode(string printerName, byte[] devMode, bool userDevMode) => Write(s => Printer(s, printerName).DevMode = devMode);

        private static string TagKey(string regKey, string tag) => regKey + "\\" + tag;

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static PRINTER_INFO_2 Printer(SpoolerState s, string name) =>
            s.Printers.FirstOrDefault(p => Same(p.pPrinterName, name)) ?? throw new Win32Exception(ErrorInvalidPrinterName, $"Printer '{name}' not found.");

        private static IEnumerable<string> Find(Func<PRINTER_INFO_2, bool> match) => Read(s => s.Printers.Where(match).Select(p => p.pPrinterName).ToList());

        private static T Read<T>(Func<SpoolerState, T> query)
        {
            lock (LockObj)
            {
                return query(Load());
            }
        }

        private static T Write<T>(Func<SpoolerState, T> change)
        {
            lock (LockObj)
            {
                var state = Load();
                var result = change(state);
                File.WriteAllText(StateFile, JsonConvert.SerializeObject(state, Formatting.Indented));
                return result;
            }
        }

        private static SpoolerState Load() =>
            File.Exists(StateFile) ? JsonConvert.DeserializeObject<SpoolerState>(File.ReadAllText(StateFile)) ?? new SpoolerState() : new SpoolerState();
    }
}
