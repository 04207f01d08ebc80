// Stand-in for the clientless agent's string extensions.
namespace ElteLix.PrintAgent.Util
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
