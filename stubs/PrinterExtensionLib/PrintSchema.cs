// Stand-in for the Windows printer-extension COM type library (printerextension.idl): the print-schema interfaces that
// the print system hands to a printer extension, as the driver UI's wrappers and sample event call them.
using System;

namespace PrinterExtensionLib
{
    public enum tagPrintSchemaConstrainedSetting
    {
        PrintSchemaConstrainedSetting_None = 0,
        PrintSchemaConstrainedSetting_PrintTicket = 1,
        PrintSchemaConstrainedSetting_Admin = 2,
        PrintSchemaConstrainedSetting_Device = 3
    }

    public enum tagPrintSchemaSelectionType
    {
        PrintSchemaSelectionType_PickOne = 0,
        PrintSchemaSelectionType_PickMany = 1
    }

    public interface IPrintSchemaElement
    {
        object XmlNode { get; }
        string Name { get; }
        string NamespaceUri { get; }
    }

    public interface IPrintSchemaDisplayableElement : IPrintSchemaElement
    {
        string DisplayName { get; }
    }

    public interface IPrintSchemaOption : IPrintSchemaDisplayableElement
    {
        int Selected { get; }
        tagPrintSchemaConstrainedSetting Constrained { get; }
        object GetPropertyValue(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
    }

    public interface IPrintSchemaOptionCollection : System.Collections.IEnumerable
    {
        uint Count { get; }
        IPrintSchemaOption GetAt(uint ulIndex);
    }

    public interface IPrintSchemaFeature : IPrintSchemaDisplayableElement
    {
        IPrintSchemaOption SelectedOption { get; set; }
        tagPrintSchemaSelectionType SelectionType { get; }
        int DisplayUI { get; }
        IPrintSchemaOption GetOption(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
    }

    public interface IPrintSchemaPageImageableSize : IPrintSchemaElement
    {
        uint ImageableSizeWidthInMicrons { get; }
        uint ImageableSizeHeightInMicrons { get; }
        uint OriginWidthInMicrons { get; }
        uint OriginHeightInMicrons { get; }
        uint ExtentWidthInMicrons { get; }
        uint ExtentHeightInMicrons { get; }
    }

    public interface IPrintSchemaParameterDefinition : IPrintSchemaDisplayableElement
    {
        int RangeMin { get; }
        int RangeMax { get; }
    }

    public interface IPrintSchemaParameterInitializer : IPrintSchemaElement
    {
        object get_Value();
        void set_Value(ref object pVar);
    }

    public interface IPrintSchemaCapabilities : IPrintSchemaElement
    {
        IPrintSchemaFeature GetFeatureByKeyName(string bstrKeyName);
        IPrintSchemaFeature GetFeature(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
        IPrintSchemaPageImageableSize PageImageableSize { get; }
        uint JobCopiesAllDocumentsMinValue { get; }
        uint JobCopiesAllDocumentsMaxValue { get; }
        IPrintSchemaOption GetSelectedOptionInPrintTicket(IPrintSchemaFeature pFeature);
        IPrintSchemaOptionCollection GetOptions(IPrintSchemaFeature pFeature);
    }

    public interface IPrintSchemaCapabilities2 : IPrintSchemaCapabilities
    {
        IPrintSchemaParameterDefinition GetParameterDefinition(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
    }

    public delegate void IPrintSchemaAsyncOperationEvent_CompletedEventHandler(IPrintSchemaTicket printTicket, int hrOperation);

    public interface IPrintSchemaAsyncOperation
    {
        void Start();
        void Cancel();
    }

    /// <summary>
    /// The async operation as the type library's coclass gives it: the operation and its Completed event.
    /// </summary>
    public interface PrintSchemaAsyncOperation : IPrintSchemaAsyncOperation
    {
        event IPrintSchemaAsyncOperationEvent_CompletedEventHandler Completed;
    }

    public interface IPrintSchemaTicket : IPrintSchemaElement
    {
        IPrintSchemaFeature GetFeatureByKeyName(string bstrKeyName);
        IPrintSchemaFeature GetFeature(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
        void ValidateAsync(out PrintSchemaAsyncOperation ppAsyncOperation);
        void CommitAsync(IPrintSchemaTicket pPrintTicketCommit, out PrintSchemaAsyncOperation ppAsyncOperation);
        void NotifyXmlChanged();
        IPrintSchemaCapabilities GetCapabilities();
        uint JobCopiesAllDocuments { get; set; }
    }

    public interface IPrintSchemaTicket2 : IPrintSchemaTicket
    {
        IPrintSchemaParameterInitializer GetParameterInitializer(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
    }
}
