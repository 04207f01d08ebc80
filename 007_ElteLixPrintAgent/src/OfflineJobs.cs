namespace ElteLix.PrintAgent
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Job posts saved while the agent could not post them. They are kept in the process and noted in the
    /// offline log (Jobs\OfflineJobs.log); the offline-posting task runs them again.
    /// </summary>
    public static class OfflineJobs
    {
        static readonly List<Action> Pending = new List<Action>();

        static string LogFile => Path.Combine(LocalConfig.Current.OfflineJobsPath, "OfflineJobs.log");

        public static int Count
        {
            get { lock (Pending) return Pending.Count; }
        }

        /// <summary>Creates the offline log anew when the saved posts have all gone, and its folder when missing.</summary>
        public static void CleanUpAndRecreateLog()
        {
            Directory.CreateDirectory(LocalConfig.Current.OfflineJobsPath);
            lock (Pending)
            {
                if (Pending.Count == 0 || !File.Exists(LogFile))
                    File.WriteAllText(LogFile, string.Empty);
            }
        }

        public static void Log(Action post)
        {
            lock (Pending)
            {
                Pending.Add(post);
                File.AppendAllText(LogFile, string.Format("{0:o} saved job post {1}{2}", DateTime.UtcNow, Pending.Count, Environment.NewLine));
            }
        }

        /// <summary>
        /// Runs the saved posts in order while the agent is registered; a post that fails stays saved with the
        /// ones after it. Returns how many were posted.
        /// </summary>
        public static int PostSaved()
        {
            var posted = 0;
            while (SettingsManager.IsRegisteredWithPrintServer())
            {
                Action post;
                lock (Pending)
                {
                    if (Pending.Count == 0) break;
                    post = Pending[0];
                }
                try
                {
                    post();
                }
                catch (Exception x)
                {
                    PrintAgent.Log.Info("saved job post failed again: {0}", x.Message);
                    break;
                }
                lock (Pending) Pending.Remove(post);
                posted++;
            }
            if (Count == 0)
                BusyFlag.Clear(BusyFlag.Reasons.OfflineJobUpload);
            return posted;
        }
    }

    /// <summary>
    /// Reasons the agent is busy, e.g. while saved jobs wait to be posted.
    /// </summary>
    public static class BusyFlag
    {
        [Flags]
        public enum Reasons
        {
            None = 0,
            OfflineJobUpload = 1,
        }

        static int current;

        public static void Set(Reasons reason)
        {
            int seen, wanted;
            do { seen = current; wanted = seen | (int)reason; }
            while (System.Threading.Interlocked.CompareExchange(ref current, wanted, seen) != seen);
        }

        public static void Clear(Reasons reason)
        {
            int seen, wanted;
            do { seen = current; wanted = seen & ~(int)reason; }
            while (System.Threading.Interlocked.CompareExchange(ref current, wanted, seen) != seen);
        }
    }

    public static class Constants
    {
        /// <summary>Names of FendeNor secure printers: "FendeNor" and an optional suffix.</summary>
        public static readonly System.Text.RegularExpressions.Regex FendeNorerNameRegex =
            new System.Text.RegularExpressions.Regex("^FendeNor(\\b|[ _-]).*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Timing log: each line carries the time since the previous one.
    /// </summary>
    public static class Profile
    {
        static readonly System.Diagnostics.Stopwatch Watch = System.Diagnostics.Stopwatch.StartNew();

        public static void Log(string messageFormat, params object[] args)
        {
            Logging.Logger.LogVerbose("[profile +{0} ms] {1}", Watch.ElapsedMilliseconds, string.Format(messageFormat, args));
            Watch.Restart();
        }
    }
}
