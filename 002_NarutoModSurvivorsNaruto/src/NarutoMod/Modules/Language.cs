/*
 * The mod's display strings. Adding a token again replaces its text: the tooltips are rebuilt from
 * the tuning on every change. Every string is kept here and written into the game's current
 * language, again whenever the game switches language.
 */
using System.Collections.Generic;

namespace NarutoMod.Modules
{
    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        static Language()
        {
            RoR2.Language.onCurrentLanguageChanged += ApplyAll;
        }

        public static void Add(string token, string text)
        {
            strings[token] = text;
            if (RoR2.Language.currentLanguage != null) RoR2.Language.currentLanguage.SetStringByToken(token, text);
        }

        // writes what the language lacks or holds otherwise (a write may itself raise the event)
        private static void ApplyAll()
        {
            foreach (KeyValuePair<string, string> entry in strings)
                if (RoR2.Language.currentLanguage.GetLocalizedStringByToken(entry.Key) != entry.Value)
                    RoR2.Language.currentLanguage.SetStringByToken(entry.Key, entry.Value);
        }
    }

    // token names the game derives from an achievement's identifier
    public static class Tokens
    {
        public static string GetAchievementNameToken(string identifier)
        {
            return "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME";
        }

        public static string GetAchievementDescriptionToken(string identifier)
        {
            return "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_DESCRIPTION";
        }
    }
}
