namespace ElteLix.PrintAgent.Contracts
{
	/// <summary>Categories of print policies (lower case, as compared).</summary>
	public static class PolicyCategory
	{
		public const string IdleStart = "idlestart";
		public const string LoginStart = "loginstart";
		public const string NotificationStart = "notificationstart";
	}
}
