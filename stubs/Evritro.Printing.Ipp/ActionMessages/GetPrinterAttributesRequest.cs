// Stand-in for the maker's IPP library: GetPrinterAttributes request.
namespace Evritro.Printing.Ipp.ActionMessages
{
    public class GetPrinterAttributesRequest : Request
    {
    }
}
