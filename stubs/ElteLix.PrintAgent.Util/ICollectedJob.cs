// Stand-in for the clientless agent's ICollectedJob: a job file held in the queue; disposing it removes the file.
using System;

namespace ElteLix.PrintAgent.Util
{
    public interface ICollectedJob : IDisposable
    {
        string FilePath { get; }
    }
}
