// Stand-in for PsLib's MessageSeverity.
namespace ElteLix.PsLib
{
    public enum MessageSeverity
    {
        None,
        Information,
        Warning,
        Failure,
    }
}
