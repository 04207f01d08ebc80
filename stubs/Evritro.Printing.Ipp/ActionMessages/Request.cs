// Stand-in for the maker's IPP library: the common part of every IPP operation request.
using System;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Authentication;
using Evritro.Printing.Ipp.Standard.Operation;

namespace Evritro.Printing.Ipp.ActionMessages
{
    public class Request
    {
        public Version Version { get; set; } = Constants.IppDefaultVersion;
        public PrinterUri PrinterUri { get; set; }
        public RequestingUserName RequestingUsername { get; set; }
        public IAuthenticationProvider AuthenticationProvider { get; set; }
        /// <summary>Attributes sent besides the standard operation attributes, in their own groups.</summary>
        public IppAttributeCollection AttributeCollection { get; set; } = new IppAttributeCollection();
        public RequestRetryPolicy RequestRetryPolicy { get; } = new RequestRetryPolicy();

        public Request WithOperationRetry(TimeSpan period, TimeSpan interval)
        {
            RequestRetryPolicy.RetryPeriod = period;
            RequestRetryPolicy.RetryInterval = interval;
            return this;
        }
    }
}
