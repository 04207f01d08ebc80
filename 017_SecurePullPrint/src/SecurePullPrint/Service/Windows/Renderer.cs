/*
 * Windows-specific IRenderer that forwards template lookup, override updates and variant reporting
 * to a single TemplateRenderer built in the constructor. It adds printing by opening the local
 * print server and a named queue for each job.
 */
using SecurePullPrint.TemplatePrint;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service.OsSpecific;
using System.Printing;

namespace SecurePullPrint.Service.Windows
{
    public class Renderer : IRenderer
    {
        private TemplateRenderer templateRenderer;

        public Renderer(string templateOverrideFolder, string branding)
        {
            this.templateRenderer = new TemplateRenderer(templateOverrideFolder, branding);
        }

        public string SharedTemplateVersion => this.templateRenderer.SharedTemplateVersion;
        public string TemplateVariant => this.templateRenderer.TemplateVariant;
        /// <summary>
        /// This property is write-only, and the callback is stored on the wrapped TemplateRenderer
        /// rather than on this class.
        /// </summary>
        public System.Action<string> OnTemplateVariantChanged
        {
            set { this.templateRenderer.OnTemplateVariantChanged = value; }
        }

        public void UpdateTemplateOverrides(string zipFileToCopy)
        {
            this.templateRenderer.UpdateTemplateOverrides(zipFileToCopy);
        }

        public bool TemplateExists(string template)
        {
            return this.templateRenderer.TemplateExists(template);
        }

        /// <summary>
        /// The print server and queue are opened per call and disposed once rendering returns, so
        /// no queue handle is held between jobs.
        /// </summary>
        public void PrintToSppQueue(string sppQueueName, TemplatePrintData data, string documentName)
        {
            using (LocalPrintServer printServer = new LocalPrintServer())
            {
                using (PrintQueue sppQueue = new PrintQueue(printServer, sppQueueName))
                {
                    this.templateRenderer.RenderToQueue(sppQueue, data, documentName, null);
                }
            }
        }

        public byte[] RenderToRaw(TemplatePrintData data)
        {
            return null;
        }
    }
}
