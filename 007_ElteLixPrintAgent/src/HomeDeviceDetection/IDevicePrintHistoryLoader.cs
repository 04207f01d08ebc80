namespace ElteLix.PrintAgent.HomeDeviceDetection
{
    /// <summary>
    /// Both methods swallow their errors, so callers need no try/catch around them.
    /// </summary>
    public interface IDevicePrintHistoryLoader
    {
        /// <summary>
        /// Loads aged device print history. Does not throw.
        /// </summary>
        DevicePrintHistory LoadDevicePrintHistoryFromFileNoThrow();

        /// <summary>
        /// Stores device print history. Does not throw.
        /// </summary>
        void SaveDevicePrintHistoryToFileNoThrow(DevicePrintHistory devices);
    }
}
