// Stand-in for the slim host's WebInvokeAttribute: the route (UriTemplate relative to the base address), HTTP method and formats of an operation.
using System;

namespace ElteLix.PrintAgent.WebHostSlim
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class WebInvokeAttribute : Attribute
    {
        public string UriTemplate { get; set; }

        public string Method { get; set; } = "POST";

        public WebMessageFormat RequestFormat { get; set; }

        public WebMessageFormat ResponseFormat { get; set; }
    }
}
