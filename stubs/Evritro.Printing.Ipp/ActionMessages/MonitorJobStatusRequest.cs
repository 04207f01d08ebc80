// Stand-in for the maker's IPP library: MonitorJobStatus request.
namespace Evritro.Printing.Ipp.ActionMessages
{
    public class MonitorJobStatusRequest : JobRequest
    {
    }
}
