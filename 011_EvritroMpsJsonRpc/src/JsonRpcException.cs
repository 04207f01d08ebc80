namespace Evritro.Mps.JsonRpc
{
    using System;

    /// <summary>
    /// Raised when a request cannot be delivered or answered; <see cref="Code"/> tells why.
    /// </summary>
    public class JsonRpcException : Exception
    {
        public JsonRpcException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public int Code { get; set; }
    }
}
