// Stand-in for the maker's IPP library: ValidateJob request.
namespace Evritro.Printing.Ipp.ActionMessages
{
    public class ValidateJobRequest : Request
    {
    }
}
