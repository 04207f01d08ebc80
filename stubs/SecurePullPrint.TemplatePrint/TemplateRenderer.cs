// Stand-in for SecurePullPrint.TemplatePrint.TemplateRenderer (maker's library, not in the repository): the
// template renderer is not rebuilt. Templates are plain-text files "<name>.txt" in the override folder; rendering
// fills in the {{placeholders}} and sends the text to the print queue as one job.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Printing;
using System.Text;

namespace SecurePullPrint.TemplatePrint
{
    public class TemplateRenderer
    {
        private readonly string _folder;
        private readonly string _branding;

        public TemplateRenderer(string templateOverrideFolder, string branding)
        {
            _folder = templateOverrideFolder ?? throw new ArgumentNullException(nameof(templateOverrideFolder));
            _branding = branding;
            Directory.CreateDirectory(_folder);
        }

        /// <summary>Content of "version.txt" in the template folder, "0" when there is none.</summary>
        public string SharedTemplateVersion => ReadSetting("version.txt") ?? "0";

        /// <summary>Content of "variant.txt" in the template folder, else the branding.</summary>
        public string TemplateVariant => ReadSetting("variant.txt") ?? _branding;

        public Action<string> OnTemplateVariantChanged { get; set; }

        /// <summary>Unpacks a template set into the folder; tells the callback when the variant changed.</summary>
        public void UpdateTemplateOverrides(string zipFileToCopy)
        {
            var before = TemplateVariant;
            ZipFile.ExtractToDirectory(zipFileToCopy, _folder, true);
            var after = TemplateVariant;
            if (after != before)
            {
                OnTemplateVariantChanged?.Invoke(after);
            }
        }

        public bool TemplateExists(string template) => File.Exists(TemplatePath(template));

        public void RenderToQueue(PrintQueue queue, TemplatePrintData data, string documentName, PrintTicket printTicket)
        {
            var text = File.ReadAllText(TemplatePath(data.Template));
            text = (data.Values ?? new System.Collections.Generic.Dictionary<string, string>())
                .Aggregate(text, (current, value) => current.Replace("{{" + value.Key + "}}", value.Value));
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var job = queue.AddJob(documentName ?? data.Template))
            {
                job.JobStream.Write(bytes, 0, bytes.Length);
                job.JobStream.Close();
            }
        }

        private string TemplatePath(string template) => Path.Combine(_folder, Path.GetFileName(template ?? string.Empty) + ".txt");

        private string ReadSetting(string fileName)
        {
            var path = Path.Combine(_folder, fileName);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
