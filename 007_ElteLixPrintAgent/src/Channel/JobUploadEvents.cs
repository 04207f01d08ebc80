namespace ElteLix.PrintAgent.Channel.Events
{
	using System;

	/// <summary>
	/// The channel job upload attempts that did not end in a post are published on: the agent's log.
	/// </summary>
	public static class JobUploadEvents
	{
		public static void Publish(object details, Exception error = null) =>
			Log.Info("job upload not posted: {0} {1}", details, error?.GetType().Name);
	}
}
