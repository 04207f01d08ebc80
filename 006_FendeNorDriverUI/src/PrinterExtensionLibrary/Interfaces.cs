using System;
using System.Threading.Tasks;

namespace FendeNorDriverUI.PrinterExtensionLibrary
{
    public static class PrinterExtensionReason
    {
        /// <summary>
        /// The print system asks the extension to show the printing preferences of a queue.
        /// </summary>
        public static readonly Guid PrintPreferences = new Guid("ec8f261f-267c-469f-b5d6-3933023c29cc");
    }

    public enum PrintSchemaConstrainedSetting
    {
        None = 0,
        PrintTicket = 1,
        Admin = 2,
        Device = 3
    }

    public enum PrintPropertyBagType
    {
        DriverProperties,
        UserProperties
    }

    public interface IPrinterQueue
    {
        string Name { get; }
    }

    public interface IPrinterPropertyBag
    {
        PrintPropertyBagType BagType { get; }
    }

    public interface IPrinterExtensionRequest
    {
        void Cancel(int hresult, string logMessage);
        void Complete();
    }

    public interface IPrinterExtensionAsyncOperation
    {
        void Cancel();
    }

    public interface IPrinterExtensionContext
    {
        IPrinterQueue Queue { get; }
        IPrintSchemaTicket Ticket { get; }
        IPrinterPropertyBag DriverProperties { get; }
        IPrinterPropertyBag UserProperties { get; }
    }

    public interface IPrinterExtensionEventArgs : IPrinterExtensionContext
    {
        string BidiNotification { get; }
        Guid ReasonId { get; }
        IPrinterExtensionRequest Request { get; }
        string SourceApplication { get; }
        Guid DetailedReasonId { get; }
        bool WindowModal { get; }
        IntPtr WindowParent { get; }
    }

    public interface IPrintSchemaDisplayableElement
    {
        string DisplayName { get; }
    }

    public interface IPrintSchemaOption : IPrintSchemaDisplayableElement
    {
        string Name { get; }
        string XmlNamespace { get; }
        bool Selected { get; }
        PrintSchemaConstrainedSetting Constrained { get; }
        object GetXmlNode();
    }

    public interface IPrintSchemaFeature : IPrintSchemaDisplayableElement
    {
        string Name { get; }
        string XmlNamespace { get; }
        IPrintSchemaOption SelectedOption { get; set; }
    }

    public interface IPrintSchemaParameterInitializer
    {
        int? IntegerValue { get; set; }
        string StringValue { get; set; }
    }

    public interface IPrintSchemaParameterDefinition : IPrintSchemaDisplayableElement
    {
        int RangeMin { get; }
        int RangeMax { get; }
    }

    public interface IPrintSchemaCapabilities
    {
        IPrintSchemaFeature GetFeatureByKeyName(string keyName);
        IPrintSchemaFeature GetFeature(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace);
        IPrintSchemaOption[] GetOptions(IPrintSchemaFeature feature);
        IPrintSchemaParameterDefinition GetParameterDefinition(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace);
        uint JobCopiesAllDocumentsMinValue { get; }
        uint JobCopiesAllDocumentsMaxValue { get; }
    }

    public interface IPrintSchemaTicket
    {
        IPrintSchemaFeature GetFeatureByKeyName(string keyName);
        IPrintSchemaFeature GetFeature(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace);
        IPrintSchemaCapabilities GetCapabilities();
        IPrintSchemaParameterInitializer GetParameterInitializer(string name, string xmlNamespace = PrintSchemaConstants.KeywordsNamespace);
        uint JobCopiesAllDocuments { get; set; }

        /// <summary>
        /// Commits the ticket's changes to the print system; completes with the operation's HRESULT.
        /// </summary>
        Task<int> CommitAsync();
    }

    public static class PrintSchemaConstants
    {
        public const string KeywordsNamespace = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
    }
}
