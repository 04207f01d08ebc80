namespace ElteLix.PrintAgent.Channel.Events
{
	using System;

	/// <summary>
	/// A job upload attempt that did not end in a post: what was known of the job and why.
	/// </summary>
	public sealed class JobUploadEventArgs : EventArgs
	{
		public JobUploadEventArgs(object details, Exception error)
		{
			Details = details;
			Error = error;
			Time = DateTime.UtcNow;
		}

		public object Details { get; }

		public Exception Error { get; }

		public DateTime Time { get; }
	}

	/// <summary>
	/// The channel job upload attempts are published on.
	/// </summary>
	public static class JobUploadEvents
	{
		public static event EventHandler<JobUploadEventArgs> Published;

		public static void Publish(object sender, object details, Exception error = null) =>
			Published?.Invoke(sender, new JobUploadEventArgs(details, error));
	}
}
