namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// One log entry handed to an <see cref="IJsonRpcLogger"/>.
    /// </summary>
    public class LogData
    {
    }
}
