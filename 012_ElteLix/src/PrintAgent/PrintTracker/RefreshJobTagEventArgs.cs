using System;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Provides the event data for the event that is triggered when the print job tag
	/// on an EnhancedMetafile could be updated.
	/// </summary>
	internal class RefreshJobTagEventArgs : EventArgs
	{
		#region Fields
		/// <summary>
		/// Null is allowed and means that no job tag is available; handlers may replace the tag
		/// through the setter.
		/// </summary>
		private string jobTag;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an instance of the RefreshJobTagEventArgs class.
		/// </summary>
		/// <param name="jobTag"></param>
		public RefreshJobTagEventArgs(string jobTag)
		{
			this.jobTag = jobTag;
		}
		#endregion

		#region Public methods and properties
		/// <summary>
		/// Gets the updated job tag. Can be null is no job tag is available.
		/// </summary>
		public string JobTag
		{
			get { return this.jobTag; }
			set { this.jobTag = value; }
		}
		#endregion
	}
}
