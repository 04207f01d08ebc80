using System;
using SecurePullPrint.TemplatePrint;

namespace ElteLix.SecurePullPrint.Service.OsSpecific
{
    /// <summary>Template printing (e.g. release or notification pages) to the secure queue.</summary>
    public interface IRenderer
    {
        string SharedTemplateVersion { get; }
        string TemplateVariant { get; }
        Action<string> OnTemplateVariantChanged { set; }
        void UpdateTemplateOverrides(string zipFileToCopy);
        bool TemplateExists(string template);
        void PrintToSppQueue(string sppQueueName, TemplatePrintData data, string documentName);
        byte[] RenderToRaw(TemplatePrintData data);
    }
}
