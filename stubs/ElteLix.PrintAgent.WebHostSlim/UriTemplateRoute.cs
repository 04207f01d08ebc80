// Part of the slim host stand-in: matches a request path and query against an operation's UriTemplate.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;

namespace ElteLix.PrintAgent.WebHostSlim
{
    internal sealed class UriTemplateRoute
    {
        private readonly string[] pathSegments;
        private readonly Dictionary<string, string> queryVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UriTemplateRoute(MethodInfo operation, WebInvokeAttribute invoke)
        {
            Operation = operation;
            Invoke = invoke;
            var template = invoke.UriTemplate ?? operation.Name;
            var queryStart = template.IndexOf('?');
            var path = queryStart < 0 ? template : template.Substring(0, queryStart);
            pathSegments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (queryStart >= 0)
            {
                // "name={variable}" pairs; the query key is matched without regard to case.
                foreach (var pair in template.Substring(queryStart + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split(new[] { '=' }, 2);
                    if (parts.Length == 2 && IsVariable(parts[1]))
                        queryVariables[parts[0]] = parts[1].Substring(1, parts[1].Length - 2);
                }
            }
        }

        public MethodInfo Operation { get; }

        public WebInvokeAttribute Invoke { get; }

        /// <summary>
        /// The template variables of the request when method and path match (query values that are missing are null),
        /// else null.
        /// </summary>
        public Dictionary<string, string> Match(string httpMethod, string[] requestSegments, NameValueCollection query)
        {
            if (!string.Equals(httpMethod, Invoke.Method ?? "POST", StringComparison.OrdinalIgnoreCase) || requestSegments.Length != pathSegments.Length)
                return null;
            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pathSegments.Length; i++)
            {
                var segment = Uri.UnescapeDataString(requestSegments[i]);
                if (IsVariable(pathSegments[i]))
                    variables[pathSegments[i].Substring(1, pathSegments[i].Length - 2)] = segment;
                else if (!string.Equals(pathSegments[i], segment, StringComparison.OrdinalIgnoreCase))
                    return null;
            }
            foreach (var pair in queryVariables)
                variables[pair.Value] = query[pair.Key];
            return variables;
        }

        private static bool IsVariable(string text) => text.Length > 2 && text[0] == '{' && text[text.Length - 1] == '}';
    }
}
