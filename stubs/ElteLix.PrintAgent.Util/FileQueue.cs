// Stand-in for the clientless agent's FileQueue: job files in the Queue folder of the agent's data folder.
using System;
using System.IO;

namespace ElteLix.PrintAgent.Util
{
    public class FileQueue
    {
        public string Folder => Path.Combine(CoreSettings.DataFolder, "Queue");

        /// <summary>Writes the job to the queue as XML.</summary>
        public ICollectedJob EnqueueServerFile(Job job)
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, (job.PrintJob?.Id ?? Guid.NewGuid().ToString("N")) + ".xml");
            File.WriteAllText(path, XmlSerializationUtil.Instance.ToXml(job));
            return new CollectedJob(path);
        }

        sealed class CollectedJob : ICollectedJob
        {
            public CollectedJob(string filePath)
            {
                FilePath = filePath;
            }

            public string FilePath { get; }

            public void Dispose() => File.Delete(FilePath);
        }
    }
}
