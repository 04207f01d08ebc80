// Stand-in for the clientless agent's SecureDirect subscription: the job is tracked through a file in the SecureDirect
// folder of the agent's data folder until it is released.
using System.IO;
using ElteLix.PrintAgent.Util;

namespace ElteLix.PrintAgent.WebApiServices
{
    public static class WebApiSecureDirectUtil
    {
        public static string Folder => Path.Combine(CoreSettings.DataFolder, "SecureDirect");

        /// <summary>The SecureDirect job file; null when the job cannot be subscribed (it has no id).</summary>
        public static string Subscribe(Job job)
        {
            var id = job.PrintJob?.Id;
            if (string.IsNullOrWhiteSpace(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, id + ".sdj");
            File.WriteAllText(path, XmlSerializationUtil.Instance.ToXml(job));
            return path;
        }
    }
}
