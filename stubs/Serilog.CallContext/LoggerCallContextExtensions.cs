// Stand-in for the maker's Serilog call-context extension (not served): tags a log event with the calling member,
// file and line.
using System.IO;
using System.Runtime.CompilerServices;

namespace Serilog
{
    public static class LoggerCallContextExtensions
    {
        public static ILogger WithCallContext(this ILogger logger, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            return logger
                .ForContext("MemberName", memberName)
                .ForContext("FilePath", Path.GetFileName(sourceFilePath))
                .ForContext("LineNumber", sourceLineNumber);
        }
    }
}
