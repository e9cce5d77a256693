// Stand-in for the game (RoR2): Language resolves tokens from what R2API's LanguageAPI registered, else the token itself.
using System.Collections.Generic;

namespace RoR2
{
    public class Language
    {
        internal static readonly Dictionary<string, string> Registered = new Dictionary<string, string>();

        public static string currentLanguageName { get; } = "en";

        public static string GetString(string token) =>
            token != null && Registered.TryGetValue(token, out string value) ? value : token;
    }
}
