// Stand-in for ElteLix.SecurePullPrint.Service.Communication.ICloudConnector (maker's library, not in the repository).
using System;

namespace ElteLix.SecurePullPrint.Service.Communication
{
    /// <summary>The service's link to the cloud, which sends it settings and commands.</summary>
    public interface ICloudConnector : IDisposable
    {
        bool IsConnected { get; }
        void Start();
        void Stop();
    }
}
