// Stand-in for I2 Localization's I2.Loc.LocalizationManager (package not available here).
namespace I2.Loc
{
    /// <summary>
    /// Holds the chosen language; with no translation tables here, a term translates to itself.
    /// </summary>
    public static class LocalizationManager
    {
        public static string CurrentLanguage { get; set; } = "English";

        public static string GetTranslation(string Term)
        {
            return Term;
        }
    }
}
