// Stand-in for PsLib's exception extensions.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace ElteLix.PsLib
{
    public static class ExceptionExtensions
    {
        /// <summary>Exceptions after which the process cannot go on.</summary>
        public static bool IsFatalException(this Exception exception) =>
            exception is OutOfMemoryException || exception is StackOverflowException || exception is AccessViolationException;

        public static HttpStatusCode? GetHttpStatusCode(this HttpRequestException exception) => exception.StatusCode;

        public static bool IsHttpStatusCode(this HttpRequestException exception, params HttpStatusCode[] codes) =>
            exception.StatusCode.HasValue && codes.Contains(exception.StatusCode.Value);
    }
}
