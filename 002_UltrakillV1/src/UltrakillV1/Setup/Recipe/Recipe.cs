using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UltrakillV1.Setup.Json;

namespace UltrakillV1.Setup.Recipe
{
    /// <summary>
    /// The mod's recipe: recipe.json in the recipe folder, read with MiniJson. It names the template
    /// bundle, the ULTRAKILL bundles to read, the Vorbis setup headers and the steps that fill the
    /// template's object shells. Every file it names is relative to the recipe folder.
    /// </summary>
    public sealed class Recipe
    {
        public const string FileName = "recipe.json";

        private string _folder;

        public string AssetVersion;
        public string OutputFile;
        public string GameBuildId;
        public string GameUnityVersion;
        public string TemplateFile;
        public string TemplateSha256;
        /// <summary>
        /// Bundle key → path under ...\aa\StandaloneWindows64 and the file name ULTRAKILL's other
        /// files reference it by. Kept in file order: the first bundle gives the Unity version.
        /// </summary>
        public readonly Dictionary<string, (string File, string GameFile)> Bundles = new Dictionary<string, (string File, string GameFile)>();
        /// <summary>Setup-header CRC32 (hex in the file) → setup header file.</summary>
        public readonly Dictionary<uint, string> VorbisSetups = new Dictionary<uint, string>();
        public readonly List<RecipeStep> Steps = new List<RecipeStep>();

        public static Recipe Load(string recipeFolder)
        {
            object json = MiniJson.Parse(File.ReadAllText(Path.Combine(recipeFolder, FileName)));
            var recipe = new Recipe
            {
                _folder = recipeFolder,
                AssetVersion = MiniJson.Str(json, "assetVersion", ""),
                OutputFile = MiniJson.Str(json, "outputFile") ?? throw new InvalidDataException("No outputFile in " + FileName),
                GameBuildId = MiniJson.Str(json, "gameBuildId", ""),
                GameUnityVersion = MiniJson.Str(json, "gameUnityVersion", ""),
                TemplateFile = MiniJson.Str(json, "template") ?? throw new InvalidDataException("No template in " + FileName),
                TemplateSha256 = MiniJson.Str(json, "templateSha256", ""),
            };
            foreach (var bundle in MiniJson.Obj(json, "bundles") ?? new Dictionary<string, object>())
                recipe.Bundles[bundle.Key] = (MiniJson.Str(bundle.Value, "file"), MiniJson.Str(bundle.Value, "gameFile", ""));
            foreach (var setup in MiniJson.Obj(json, "vorbisSetups") ?? new Dictionary<string, object>())
                recipe.VorbisSetups[uint.Parse(setup.Key, NumberStyles.HexNumber, CultureInfo.InvariantCulture)] = (string)setup.Value;
            // A step's arguments are read from the step object itself; "glow" is a source for a
            // skill icon (an object) and a colour for a portrait (an array), so Obj keeps only the
            // former.
            foreach (object step in MiniJson.Arr(json, "steps") ?? new List<object>())
                recipe.Steps.Add(new RecipeStep
                {
                    Op = MiniJson.Str(step, "op"),
                    Label = MiniJson.Str(step, "label", ""),
                    Target = MiniJson.Long(step, "target"),
                    Optional = MiniJson.Bool(step, "optional"),
                    Source = SourceRef.From(MiniJson.Obj(step, "source")),
                    Glow = SourceRef.From(MiniJson.Obj(step, "glow")),
                    Args = step,
                });
            return recipe;
        }

        /// <summary>Full path of a file named by the recipe; forward slashes are accepted.</summary>
        public string PathOf(string relative)
        {
            return Path.GetFullPath(Path.Combine(_folder, relative.Replace('/', Path.DirectorySeparatorChar)));
        }
    }
}
