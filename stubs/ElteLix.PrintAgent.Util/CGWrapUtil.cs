// Stand-in for the clientless agent's CG-wrap renderer: the print data behind a plain header naming the job, the
// target device and the data length.
using System.Text;

namespace ElteLix.PrintAgent.Util
{
    public static class CGWrapUtil
    {
        /// <summary>The wrapped job file; null when there is no data to wrap.</summary>
        public static byte[] CreateCGWrapJobFile(byte[] data, Job job, string targetDevice)
        {
            if (data == null || data.Length == 0)
                return null;
            var header = Encoding.ASCII.GetBytes($"CGWRAP 1\njob={job.PrintJob?.Id}\ndevice={targetDevice}\nlength={data.Length}\n\n");
            var wrapped = new byte[header.Length + data.Length];
            header.CopyTo(wrapped, 0);
            data.CopyTo(wrapped, header.Length);
            return wrapped;
        }
    }
}
