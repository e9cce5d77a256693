// Stand-in for R2API's LanguageAPI (R2API.Language): tokens added here are what RoR2's Language resolves.
using RoR2;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.Registered[key] = value;
    }
}
