namespace ElteLix.PrintAgent.HomeDeviceDetection
{
    /// <summary>
    /// Aged print history of the devices the agent has printed to.
    /// </summary>
    public class DevicePrintHistory
    {
    }

    /// <summary>
    /// A network adapter of the machine, as the home-network heuristics see it.
    /// </summary>
    public class NetworkAdapter
    {
    }
}
