/*
 * Picks the text for the game's language: Chinese when the game runs in Chinese, else English.
 */
namespace EveNavD.Core
{
    public static class L10n
    {
        public static string T(string zh, string en)
        {
            string language = Localization.language;
            return language != null && language.StartsWith("zh") ? zh : en;
        }
    }
}
