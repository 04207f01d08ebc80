// Stand-in for ElteLix.Shared.PrintTracker.Library's IJobUserNamePlugin: a plug-in that reads a job's user name from its spool data.
using System.IO;

namespace ElteLix.Shared.PrintTracker.Library
{
    public interface IJobUserNamePlugin
    {
        /// <summary>The user name found in the spool data, or null or blank when the plug-in finds none.</summary>
        string GetUserName(Stream spoolData);
    }
}
