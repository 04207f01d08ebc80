// Stand-in for AssetManagement's ILogger: the logger the library writes to.
using System;

namespace ElteLix.AssetManagement.Library.Logging
{
    public interface ILogger
    {
        void LogVerbose(string messageFormat, params object[] args);
        void Log(string messageFormat, params object[] args);
        void LogError(Exception exception, string messageFormat, params object[] args);
        void LogError(string messageFormat, params object[] args);
        bool IncludeVerbose { get; set; }
        string SourceName { get; }
    }
}
