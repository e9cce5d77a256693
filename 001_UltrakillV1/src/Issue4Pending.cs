// TEMPORARY (issue 5): signature-only shell of V1AssetSetup (Modules/AssetSetup/V1AssetSetup.cs, out of the
// build until the setup library's classes of issue 4 land). It does nothing. Delete this file then.
using BepInEx.Configuration;
using BepInEx.Logging;

namespace UltrakillV1.Modules.AssetSetup
{
    public static class V1AssetSetup
    {
        public static string BundlePath { get; private set; }
        public static void Init(ConfigFile config, ManualLogSource log) { }
        public static void Update() { }
        public static void OnGUI() { }
    }
}
