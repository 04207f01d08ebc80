namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// Interface for logging.
    /// </summary>
    public interface IJsonRpcLogger
    {
        /// <summary>
        /// Called when a new log entry is ready for transportation.
        /// </summary>
        /// <param name="logData">
        /// Instance of log data.
        /// </param>
        void Log(LogData logData);
    }
}
