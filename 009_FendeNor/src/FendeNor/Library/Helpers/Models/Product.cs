namespace FendeNor.Library.Helpers.Models
{
    /// <summary>
    /// Names of the product as installed.
    /// </summary>
    public static class Product
    {
        /// <summary>
        /// Output device of a secure-release queue: jobs go to the local FendeNor service.
        /// </summary>
        public const string DefaultOutputAgent = "local://FendeNorService";
        public const string Manufacturer = "Evritro";
        public const string Name = "FendeNor";
        public const string DriverName = "Evritro IPP FendeNor Driver";
    }
}
