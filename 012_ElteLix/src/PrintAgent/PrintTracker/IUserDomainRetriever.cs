namespace ElteLix.PrintAgent.PrintTracker
{
    /// <summary>
    /// Finds the domain of a print job's owner.
    /// </summary>
    public interface IUserDomainRetriever
    {
        string GetUserDomain(string username, bool noThrow);
    }
}
