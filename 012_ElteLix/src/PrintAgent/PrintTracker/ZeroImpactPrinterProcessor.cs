using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using ElteLix.Library;
using ElteLix.PrintAgent.PrintTracker.Resources;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// The spool directory and batch file format of zero-impact capture (capture from the queues, without the
	/// profiler print processor).
	/// </summary>
	internal static class ZeroImpactPrinterProcessor
	{
		/// <summary>
		/// Returns the full path of the tracker spool directory; an empty setting falls back to the default one.
		/// The directory must be absolute and exist.
		/// </summary>
		public static string ValidateTrackerSpoolDirectory(string trackerSpoolDirectory)
		{
			if (string.IsNullOrWhiteSpace(trackerSpoolDirectory))
			{
				trackerSpoolDirectory = Resources.Registry.DefaultSpoolDirectoryValue;
				Log.ReportWarning(SR.DefaultSpoolDirectoryFallback, trackerSpoolDirectory);
			}
			string path = Environment.ExpandEnvironmentVariables(trackerSpoolDirectory);
			if (!Path.IsPathRooted(path))
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, SR.ErrorPathIsNotAbsolute, path), "trackerSpoolDirectory");
			}
			if (!Directory.Exists(path))
			{
				throw new DirectoryNotFoundException(string.Format(CultureInfo.CurrentCulture, SR.ErrorDirectoryNotFound, path));
			}
			return Path.GetFullPath(path);
		}

		public static XmlWriterSettings JobBatchFileXmlWriterSettings()
		{
			return new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
		}
	}
}
