// Stand-in for the maker's IPP library: CreateJob request.
namespace Evritro.Printing.Ipp.ActionMessages
{
    public class CreateJobRequest : Request
    {
    }
}
