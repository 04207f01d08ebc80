// Stand-in for the maker's IPP library: job id, state and message of a job operation's response.
namespace Evritro.Printing.Ipp.ActionMessages
{
    public class JobResponse
    {
        public int JobId { get; set; }
        public IppJobState JobState { get; set; }
        public string Message { get; set; }
    }
}
