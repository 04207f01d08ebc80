// Stand-in for PsLib's ErrorMessage: an error the agent reports to the user or the backend.
using System.Net;

namespace ElteLix.PsLib
{
    public class ErrorMessage
    {
        public string FileName { get; set; }
        public string ReportedErrorCode { get; set; }
        public string Message { get; set; }
        public HttpStatusCode HttpStatus { get; set; }
        public MessageSeverity Severity { get; set; }
        public string Supplement { get; set; }
        public bool UrgeReport { get; set; }
    }
}
