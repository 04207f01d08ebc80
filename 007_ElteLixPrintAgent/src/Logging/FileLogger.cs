/*
 * Appends formatted log lines to "<source>.log" in a log folder and rotates the file when it
 * reaches a size limit. Log writes under lockObj. When the length reaches MaxLogSizeInBytes,
 * RotateLogFile closes the stream and starts a background thread. That thread moves the file into
 * a timestamped folder under "<source>LogArchive" and then runs TidyArchiveFolder, which deletes
 * the oldest archives once their combined size reaches the same limit. The next Log call reopens a
 * fresh file. Dispose nulls the lock objects, and every entry point checks them first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ElteLix.PrintAgent.Support;
using ElteLix.PsLib;

namespace ElteLix.PrintAgent.Logging {
	/// <summary>
	/// File logger
	/// </summary>
	public sealed class FileLogger : FormattedLogger, IDisposable {
		/// <summary>
		/// The stream is opened lazily by PrepareLogStream and set to null by rotation and by
		/// Dispose, both under lockObj.
		/// </summary>
		FileStream fileStream;
		object lockObj = new object();
		object archiveLockObj = new object();
		
		public FileLogger(
			string sourceName, 
			string logFolder, 
			bool includeVerbose, 
			bool autoFlush,
			long maxFileSizeInBytes) {
			
			// Empty arguments throw out of the constructor. Failures inside the try below are only
			// traced, and they leave the logger disposed.
			ValidateArgumentNotEmpty("sourceName", sourceName);
			ValidateArgumentNotEmpty("logFolder", logFolder);
			
			this.IncludeVerbose = includeVerbose;
			this.AutoFlush = autoFlush;
			this.MaxLogSizeInBytes = maxFileSizeInBytes;

			try {
				this.SourceName = sourceName;
				// Example: source "Agent" and folder "C:\Logs" give "C:\Logs\Agent.log" and the
				// archive folder "C:\Logs\AgentLogArchive".
				this.LogFilename = Path.Combine(logFolder, sourceName + ".log");
				this.LogArchiveFolder = Path.Combine(logFolder, sourceName + "LogArchive");

				if (!Directory.Exists(logFolder))
				{
					Directory.CreateDirectory(logFolder);
				}

				this.PrepareLogStream(true);
			} catch(Exception ex) {
				LogLogError("Failed to initialize log file with errors: {0}", ex.Message);
				// A logger disposed here silently drops every later message, because Log returns
				// on IsDisposed.
				this.Dispose();
			}
		}
	
		public bool AutoFlush {
			get; private set;
		}

		public long MaxLogSizeInBytes {
			get; private set;
		}

		public bool IsDisposed {
			get; private set;
		}

		public string LogFilename {
			get; private set;
		}

		public string LogArchiveFolder {
			get; private set;
		}
		
		/// <summary>
		/// Returns up to maxCount full paths of "&lt;source&gt;_*.zip" files in the archive folder,
		/// newest first by last write time.
		/// </summary>
		public IEnumerable<string> GetArchivedFiles(int maxCount = 2) {
			return new DirectoryInfoWrapper(LogArchiveFolder) 
				.GetFiles(SourceName + "_*.zip")
				.OrderByDescending(fi => fi.LastWriteTimeUtc)
				.Select(fi => fi.FullName)
				.Take(maxCount);
		}

		public void RotateNow() {
			RotateLogFile(null);
		}

		protected override void Log(MessageType messageType, string message) {

			// This check stops lock(null) from throwing after Dispose. IsDisposed is tested again
			// inside the lock because Dispose may run in between.
			if(IsDisposed || lockObj == null)
				return;

			bool rotate;
			lock(lockObj) {
				if(IsDisposed)
					return;

				// Rotation leaves fileStream null, and this call reopens the log file in append
				// mode before the write.
				PrepareLogStream(true);
				fileStream.WriteToBufferUsingEncoding(message);

				if(AutoFlush) {
					fileStream.Flush();
				}

				// A limit of 0 or less turns size rotation off. Example: with a limit of 1000000
				// and a length of 1000020 after this write, the file is rotated.
				rotate = MaxLogSizeInBytes > 0 && fileStream.Length >= MaxLogSizeInBytes;
			}

			// The size is read under the lock, and RotateLogFile takes the lock itself.
			if(rotate)
			{
				// The rotation runs outside the lock because RotateLogFile takes lockObj itself.
				RotateLogFile();
			}
		}

		#region private methods
		void ValidateArgumentNotEmpty(string name, string arg) {
			if(string.IsNullOrEmpty(arg)) {
				throw new ArgumentException("Argument cannot be empty.", name);
			}
		}

		void PrepareLogStream(bool append) {
			if(fileStream != null) {
				fileStream.Flush();
				if(Path.GetFullPath(LogFilename) != fileStream.Name)
					fileStream.Close();
			}

			if(fileStream == null) {
				fileStream = new FileStream(LogFilename, append ? FileMode.Append : FileMode.OpenOrCreate, FileAccess.Write);
			}
		}
		
		/// <summary>
		/// Errors go to Trace and not through this logger, so a failing log file cannot recurse
		/// into itself.
		/// </summary>
		void LogLogError(string format, params object[] args) {
			Trace.TraceError(SourceName + " : " + format, args);
			Trace.Flush();
		}
		
		void RotateLogFile(EventWaitHandle archivedEvent = null) {

			if(IsDisposed || lockObj == null)
				return;

			lock(lockObj) {
				if(IsDisposed)
					return;

				try {
					// Seal the current log file before handing it off to the archive thread.
					if(fileStream != null) {
						fileStream.Flush();
						fileStream.Dispose();
						fileStream = null;
					}

					// The thread captures the lock object now, so it still locks the same instance
					// after Dispose sets the field to null.
					var rotateLock = lockObj;
					new Thread(() => {
							try {
								// The folder name is the source plus the local time as
								// "_yyyy-MM-dd_HH-mm-ss". If that folder already exists, for
								// example after two rotations in the same second, the file is
								// moved into the archive folder's root instead.
								var desiredArchivePath = Path.Combine(LogArchiveFolder, SourceName + DateTime.Now.ToString("_yyyy-MM-dd_HH-mm-ss"));
								var actualArchivePath = LogArchiveFolder;

								if (!Directory.Exists(desiredArchivePath))
								{
									PsUtils.PatientDirectoryCreate(desiredArchivePath);
									actualArchivePath = desiredArchivePath;
								}
								
								// The move happens under the lock so Log cannot reopen the file
								// during it. A stream that a Log call reopened since the seal
								// above is closed first.
								lock(rotateLock) {
									if(fileStream != null) {
										fileStream.Dispose();
										fileStream = null;
									}
									File.Move(LogFilename, Path.Combine(actualArchivePath, SourceName + ".log"));
								}
								TidyArchiveFolder(archivedEvent);
							} catch(Exception ex) {
								LogLogError("Failed to archive log file '{0}' with errors: {1}", LogFilename, ex.ToLoggableString());
							}
						}) {
						// A background thread does not keep the process alive while archiving is
						// still pending.
						IsBackground = true
					}.Start();
				} catch(Exception ex) {
					LogLogError("Failed to archive log file '{0}' with errors: {1}", LogFilename, ex.ToLoggableString());
				}
			}
		}
		
		void TidyArchiveFolder(EventWaitHandle archivedEvent) {

			if(IsDisposed || archiveLockObj == null)
				return;

			// Only allow one archive/tidy operation at a time.
			lock(archiveLockObj) {
				if(IsDisposed)
					return;

				// Give the most recent archive time to be written before tidying.
				Thread.Sleep(100);
				var archive = new DirectoryInfoWrapper(LogArchiveFolder);

				// Newest archive is always first (dates descending).
				var archives = archive
					.GetFiles(SourceName + "_*.zip")
					.OrderByDescending(fi => fi.LastWriteTimeUtc)
					.Select(fi => fi.FullName)
					.ToArray();

				// Archives are kept while the running total stays under MaxLogSizeInBytes; once it
				// is reached, the rest are deleted. -1 means no limit and keeps every archive.
				long scannedLogsSize = 0;
				const long KNoLogSizeLimit = -1;
				// Archive folders are sorted by full name, descending. Because the timestamp
				// suffix sorts by time, the newest are counted first and kept. Example: a 10 MB
				// limit and folders of 4, 4 and 4 MB give running totals of 4 and 8, which are
				// kept, then 12, which deletes the oldest.
				foreach (DirectoryInfoWrapper log in archive.GetDirectories().OrderByDescending(d => d.FullName))
				{
					if (MaxLogSizeInBytes != KNoLogSizeLimit)
					{
						scannedLogsSize += log.GetLength();

						if (scannedLogsSize < MaxLogSizeInBytes)
						{
							continue;
						}
					}
					else
					{
						continue;
					}

					PsUtils.PatientDirectoryDelete(log.FullName, integrateSubFolders: true);
				}

				if (MaxLogSizeInBytes != KNoLogSizeLimit)
				{
					// Zip files continue the running total left by the folders, so they are all
					// deleted once the folders alone have reached the limit.
					foreach (string archivedPath in archives)
					{
						scannedLogsSize += new FileInfo(archivedPath).Length;

						if (scannedLogsSize < MaxLogSizeInBytes)
						{
							continue;
						}

						File.Delete(archivedPath);
					}
				}

				// The event is signalled only after tidying finishes. A caller waiting on it can
				// therefore rely on the archive folder being settled.
				if(archivedEvent != null)
					archivedEvent.Set();
			}
		}
		#endregion


		#region IDisposable
		public void Dispose() {
			Dispose(true);
		}
		/// <summary>
		/// The stream is closed and lockObj is cleared under the lock. A thread that was waiting on
		/// the lock then sees IsDisposed and returns.
		/// </summary>
		void Dispose(bool disposing) {
			
			if(IsDisposed || lockObj == null)
				return;

			lock(lockObj) {
				if(fileStream != null) {
					fileStream.Dispose();
					fileStream = null;
				}
				lockObj = null;
				IsDisposed = true;
			}

			lock(archiveLockObj) {
				archiveLockObj = null;
			}
		}
		#endregion
	}
}
