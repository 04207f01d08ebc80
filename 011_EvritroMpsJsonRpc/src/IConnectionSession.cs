namespace Evritro.Mps.JsonRpc
{
    using System;
    using System.Collections.Generic;

    public interface IConnectionSession
    {
        string SessionId { get; }
        string Tag { get; }
        DateTime StartTimeUtc { get; }
        IDictionary<string, string> Properties { get; }
    }

    public interface IConnectionSessionHost
    {
        int SessionCount { get; }
        IEnumerable<string> ListSessions();
        IEnumerable<IConnectionSession> ListSessionDetails();
        IConnectionSession GetSession(string sessionId);
        bool ContainsSession(string sessionId);
        void CloseSession(string sessionId);
        string FindSessionId(string route, RouteSelection routeSelection);
        IJsonRpcExchange GetJsonRpcExchange(string route, RouteSelection routeSelection = RouteSelection.AnyMatched);
        event EventHandler<ConnectionSessionEventArgs> SessionAdded;
        event EventHandler<ConnectionSessionEventArgs> SessionRemoved;
        event EventHandler<SessionRejectedEventArgs> SessionRejected;
    }
}
