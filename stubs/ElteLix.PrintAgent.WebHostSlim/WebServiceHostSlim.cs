// Stand-in for the maker's slim REST host: serves the [WebInvoke] operations of a service object over the framework's
// HttpListener, routing by UriTemplate and HTTP method, reading and writing JSON (or XML), and authenticating every
// caller (Windows authentication by default) before the operation runs under the caller's principal.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ElteLix.PrintAgent.WebHostSlim
{
    public sealed class WebServiceHostSlim : IDisposable
    {
        /// <summary>
        /// Checks who is calling. A service may implement it itself; otherwise <see cref="Default"/> is used.
        /// </summary>
        public interface IAuthenticationProvider
        {
            /// <summary>The WWW-Authenticate value sent with a 401 answer.</summary>
            string GetAuthenticateHeaderValue(Uri requestUri);

            /// <summary>The caller of the request, or null when the request carries no valid credentials.</summary>
            IPrincipal Authenticate(Uri requestUri, NameValueCollection headers);

            /// <summary>Windows authentication: Negotiate, done by the listener with the operating system.</summary>
            static IAuthenticationProvider Default { get; set; } = new WindowsAuthenticationProvider();

            static string GetDefaultAuthenticateHeaderValue(Uri requestUri) => "Negotiate";
        }

        private static readonly AsyncLocal<IPrincipal> ListenerUser = new AsyncLocal<IPrincipal>();

        private readonly object service;
        private readonly List<UriTemplateRoute> routes;
        private HttpListener listener;
        private string basePath;

        public WebServiceHostSlim(object service)
        {
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            routes = service.GetType().GetInterfaces()
                .Where(i => i.GetCustomAttribute<ServiceContractAttribute>() != null)
                .SelectMany(i => i.GetMethods())
                .Select(m => new { Method = m, Invoke = m.GetCustomAttribute<WebInvokeAttribute>() })
                .Where(x => x.Invoke != null)
                .Select(x => new UriTemplateRoute(x.Method, x.Invoke))
                .ToList();
        }

        /// <summary>Starts listening on the base address; operations are served below it.</summary>
        public void Open(Uri baseUri)
        {
            var prefix = baseUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/";
            basePath = new Uri(prefix).AbsolutePath;
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            // Windows authentication is left to the listener (HTTP.sys) when the Windows provider decides: as the default
            // provider, asked directly or through a service that authenticates by handing on to it (as the policy service does).
            listener.AuthenticationSchemeSelectorDelegate = request =>
                IAuthenticationProvider.Default is WindowsAuthenticationProvider ? AuthenticationSchemes.IntegratedWindowsAuthentication : AuthenticationSchemes.Anonymous;
            listener.Start();
            Task.Run(() => AcceptLoop(listener));
        }

        public void Dispose()
        {
            var stopping = listener;
            listener = null;
            if (stopping != null)
            {
                try
                {
                    stopping.Stop();
                    stopping.Close();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private IAuthenticationProvider Provider => service as IAuthenticationProvider ?? IAuthenticationProvider.Default;

        private async Task AcceptLoop(HttpListener active)
        {
            while (active.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await active.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception x) when (x is HttpListenerException || x is ObjectDisposedException || x is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var relative = request.Url.AbsolutePath.Length > basePath.Length ? request.Url.AbsolutePath.Substring(basePath.Length) : string.Empty;
                var segments = relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, string> variables = null;
                var route = routes.FirstOrDefault(r => (variables = r.Match(request.HttpMethod, segments, request.QueryString)) != null);
                if (route == null)
                {
                    Answer(response, HttpStatusCode.NotFound, "text/plain", "No operation at " + request.HttpMethod + " " + request.Url.AbsolutePath);
                    return;
                }

                IPrincipal caller = null;
                if (!IsAnonymous(route.Operation))
                {
                    ListenerUser.Value = context.User;
                    caller = Provider.Authenticate(request.Url, request.Headers);
                    if (caller == null)
                    {
                        response.AddHeader("WWW-Authenticate", Provider.GetAuthenticateHeaderValue(request.Url));
                        Answer(response, HttpStatusCode.Unauthorized, "text/plain", "Authentication required");
                        return;
                    }
                }

                var arguments = BindArguments(route, variables, request);
                object result;
                var previous = Thread.CurrentPrincipal;
                Thread.CurrentPrincipal = caller;
                try
                {
                    result = route.Operation.Invoke(service, arguments);
                }
                finally
                {
                    Thread.CurrentPrincipal = previous;
                }
                WriteResult(response, route, result);
            }
            catch (Exception exception)
            {
                var error = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                var status = error is JsonException || error is FormatException || error is ArgumentException ? HttpStatusCode.BadRequest
                    : error is UnauthorizedAccessException ? HttpStatusCode.Forbidden
                    : HttpStatusCode.InternalServerError;
                try
                {
                    Answer(response, status, "application/json", JsonConvert.SerializeObject(new { Message = error.Message }));
                }
                catch (Exception)
                {
                    // The client has gone; nothing to answer.
                }
            }
        }

        private static bool IsAnonymous(MethodInfo operation)
        {
            return operation.GetCustomAttributes<CategoryAttribute>().Any(c => c.Category == "Anonymous");
        }

        private static object[] BindArguments(UriTemplateRoute route, Dictionary<string, string> variables, HttpListenerRequest request)
        {
            var parameters = route.Operation.GetParameters();
            var arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (variables.TryGetValue(parameters[i].Name, out var text))
                {
                    arguments[i] = text == null || type == typeof(string) ? text : Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (typeof(Stream).IsAssignableFrom(type))
                {
                    arguments[i] = request.InputStream;
                }
                else
                {
                    // The one parameter the template does not name is the message body.
                    using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                    {
                        var body = reader.ReadToEnd();
                        if (route.Invoke.RequestFormat == WebMessageFormat.Json)
                        {
                            arguments[i] = JsonConvert.DeserializeObject(body, type);
                        }
                        else if (body.Length > 0)
                        {
                            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(body)))
                                arguments[i] = new DataContractSerializer(type).ReadObject(stream);
                        }
                    }
                }
            }
            return arguments;
        }

        private static void WriteResult(HttpListenerResponse response, UriTemplateRoute route, object result)
        {
            if (route.Operation.ReturnType == typeof(void) || result == null)
            {
                Answer(response, HttpStatusCode.OK, null, null);
            }
            else if (result is Stream stream)
            {
                response.StatusCode = (int)HttpStatusCode.OK;
                response.ContentType = "application/octet-stream";
                using (stream)
                    stream.CopyTo(response.OutputStream);
                response.Close();
            }
            else if (route.Invoke.ResponseFormat == WebMessageFormat.Json)
            {
                Answer(response, HttpStatusCode.OK, "application/json", JsonConvert.SerializeObject(result));
            }
            else
            {
                using (var buffer = new MemoryStream())
                {
                    new DataContractSerializer(result.GetType()).WriteObject(buffer, result);
                    Answer(response, HttpStatusCode.OK, "application/xml", Encoding.UTF8.GetString(buffer.ToArray()));
                }
            }
        }

        private static void Answer(HttpListenerResponse response, HttpStatusCode status, string contentType, string body)
        {
            response.StatusCode = (int)status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = contentType + "; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        /// <summary>
        /// Windows authentication: the listener runs the Negotiate exchange with the operating system, and the caller is the
        /// Windows account it established (no caller when the request did not authenticate).
        /// </summary>
        private sealed class WindowsAuthenticationProvider : IAuthenticationProvider
        {
            public string GetAuthenticateHeaderValue(Uri requestUri) => IAuthenticationProvider.GetDefaultAuthenticateHeaderValue(requestUri);

            public IPrincipal Authenticate(Uri requestUri, NameValueCollection headers)
            {
                var user = ListenerUser.Value;
                return user?.Identity != null && user.Identity.IsAuthenticated ? user : null;
            }
        }
    }
}
