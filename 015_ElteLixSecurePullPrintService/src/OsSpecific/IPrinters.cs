using System;
using System.Collections.Generic;
using Evritro.Mps.PpdParser;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service.OsSpecific
{
    /// <summary>Secure and direct-print queues, drivers and their configurations, as the OS provider serves them.</summary>
    public interface IPrinters
    {
        bool IsPrintQueueInstalled { get; }
        bool PdfDriverInstalled();
        void InstallPdfDriver();
        void CreateQueue();
        void CleanUpOrphanIppPorts();
        void CreateIppDirectPrintQueue(DirectPrinter printer, IPpdBuilder ppdBuilder, Action<DirectPrinter> onOsQueueNamePrepared = null);
        void ApplyIppQueueConfiguration(DirectPrinter printer);
        void EnsureSecureDeliveryPort();
        bool CreateWfhDirectPrintQueue(DirectPrinter printer, string[] supportedFormats);
        bool DeleteDirectPrintQueue(string queueName);
        DirectPrinter[] ListDirectPrintQueues();
        IEnumerable<string> ListLocalQueues();
        DirectPrinter DetectDirectPrint(string queueName);
        void ShareQueue();
        void RemoveQueues();
        void DeleteQueue(string osQueue, bool deletePort = false);
        PrintQueueInfo GetInstalledFendeNorQueueInfo();
        bool BlueprintIppQueueExists(string ippQueueUri);
        IEnumerable<DriverInfo> ListPrintDrivers();
        DriverInfo GetQueueDriverInfo(string queueName);
        string UpdateQueueName(DirectPrinter printer, string suggestedNewName);
        void SaveDriver(string driverName, string outputPath);
        void SaveQueueConfig(string queueName, string outputPath, string userAccountName);
        void InstallDriver(DriverInfo driverInfo, string driverFile);
        string InstallQueue(DirectPrinter directPrinter, DriverInfo driverInfo, string configFile);
        string UpdateQueue(DirectPrinter directPrinter, DriverInfo driverInfo, string configFile);
        string UpdateQueueAddress(DirectPrinter directPrinter);
        void TagPrinter(DirectPrinter directPrinter);
        Guid GenerateConfigGuid(DriverInfo driver, DriverConfig driverConfig);
    }
}
