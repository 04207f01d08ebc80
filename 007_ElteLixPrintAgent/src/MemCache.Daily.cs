namespace ElteLix.PrintAgent
{
    public static partial class MemCache
    {
        /// <summary>
        /// The policy of cached values that are renewed once a day.
        /// </summary>
        public static Policy Daily => new Policy { Category = "Daily" };
    }
}
