namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// A condition that stops job capture while it holds (see <see cref="FaultConditions"/>).
	/// </summary>
	internal interface IFaultTest
	{
		bool IsFaulted(out string errorMessage);

		string TestName { get; }
	}
}
