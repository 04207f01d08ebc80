/*
 * Supplies a list of NetworkAdapter values to its callers.
 */
using System.Collections.Generic;

namespace ElteLix.PrintAgent.HomeDeviceDetection
{
    public interface INetworkAdapters
    {
        List<NetworkAdapter> GetNetworkAdapters();
    }
}
