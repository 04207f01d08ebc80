// Stand-in for the maker's IPP library: CancelJob request.
namespace Evritro.Printing.Ipp.ActionMessages
{
    public class CancelJobRequest : JobRequest
    {
    }
}
