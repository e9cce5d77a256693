// Stand-in for BepInEx's Paths (BepInEx.dll): the loader's folders, here a BepInEx folder beside the running program.
using System;
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string BepInExRootPath => Path.Combine(AppContext.BaseDirectory, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string CachePath => Path.Combine(BepInExRootPath, "cache");
    }
}
