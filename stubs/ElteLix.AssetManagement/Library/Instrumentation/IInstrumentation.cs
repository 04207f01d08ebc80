// Stand-in for AssetManagement's IInstrumentation (collection counters); nothing here reads it.
namespace ElteLix.AssetManagement.Library.Instrumentation
{
    public interface IInstrumentation
    {
    }
}
