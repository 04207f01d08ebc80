namespace FendeNorDriverUI.Localization
{
    /// <summary>
    /// Something shown with a localized caption: the resource key and the text to show when no translation exists.
    /// </summary>
    public interface ILocalizationKey
    {
        string LocalizationKey { get; set; }

        string DisplayName { get; }
    }
}
