namespace ElteLix.PrintScout.Common
{
    /// <summary>
    /// Whether PJL extraction runs, and the patterns that override the built-in ones (null or empty keeps the built-in).
    /// </summary>
    public interface IPjlContentExtractorSettings
    {
        bool Enabled { get; }

        string MatchUserRegex { get; }

        string MatchJobNameRegex { get; }

        string MatchOverrideJobNameRegex { get; }
    }
}
