namespace Evritro.Mps.JsonRpc
{
    using System;
    using System.Linq;
    using Evritro.Mps.JsonRpc.WebSockets;

    /// <summary>
    /// Picks the session a request goes to. A session matches a route when its routing key starts with it.
    /// </summary>
    public class SessionSelector
    {
        readonly Random random = new Random();

        /// <summary>
        /// Returns the routing key of the chosen session, or null when none matches.
        /// </summary>
        public string SelectSession(WebSocketExchangeServer server, string route, RouteSelection routeSelection)
        {
            route = route ?? string.Empty;
            if (routeSelection == RouteSelection.Exact)
            {
                return server.ContainsSession(route) ? route : null;
            }

            var matched = server.ListSessions().Where(x => x.StartsWith(route, StringComparison.Ordinal))
                .OrderBy(x => x, StringComparer.Ordinal).ToList();
            if (matched.Count == 0)
            {
                return null;
            }

            if (routeSelection == RouteSelection.FirstMatched)
            {
                return matched[0];
            }

            lock (this.random)
            {
                return matched[this.random.Next(matched.Count)];
            }
        }
    }
}
