// Stand-in for ElteLix.Library's PSException: the library's own error type.
using System;

namespace ElteLix.Library
{
    public class PSException : Exception
    {
        public PSException(string message) : base(message)
        {
        }
    }
}
