namespace ElteLix.PrintAgent.WebHostSlim
{
    /// <summary>
    /// Web Message Format.
    /// </summary>
    public enum WebMessageFormat
    {
        /// <summary>
        /// XML Format.
        /// </summary>
        Xml,

        /// <summary>
        /// JSON Format.
        /// </summary>
        Json
    }
}
