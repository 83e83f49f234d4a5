namespace SelsaRio.Schlicht.Localization
{
    /// <summary>
    /// Supported languages; English is 0, the default.
    /// </summary>
    public enum LocalizationLanguage
    {
        English,
        Deutsch,
        SchwiizerDütsch,
        French,
        Italiano,
        Japanese,
        Chinese
    }
}
