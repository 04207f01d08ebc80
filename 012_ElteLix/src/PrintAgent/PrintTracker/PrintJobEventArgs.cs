using System;


namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Provides data about the EnhancedMetafile that has just be completed.
	/// </summary>
	internal class PrintJobEventArgs : EventArgs
	{
		#region Fields
		private int jobId;
		private string printerName;
		#endregion
		#region Constructors
		/// <summary>
		/// Creates an instance of the PrintJobEventArgs class
		/// </summary>
		/// <param name="printerName">name of the printer</param>
		/// <param name="jobId">id of the print job</param>
		public PrintJobEventArgs(string printerName, int jobId)
		{
			this.printerName = printerName;
			this.jobId = jobId;
		}
		#endregion
		#region Public properties
		/// <summary>
		/// Gets the id of the just completed print job on the associated printer.
		/// </summary>
		public int JobId
		{
			get { return this.jobId; }
		}
		/// <summary>
		/// Gets the unqualified printer name of the printer used for the just completed job.
		/// </summary>
		public string PrinterName
		{
			get { return this.printerName; }
		}
		#endregion
	}
}
