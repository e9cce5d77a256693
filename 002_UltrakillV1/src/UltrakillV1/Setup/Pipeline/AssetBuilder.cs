/*
 * Builds the mod bundle from a recipe. It checks the template bundle and the game's bundles, then
 * finds each recipe step's source object in the game's files. It applies the steps to objects of
 * the template bundle's first serialized file and writes the result as an LZ4-compressed bundle.
 * Build is the entry point and turns any exception into an error key on the returned result. Run
 * does the work in order: ResolveAll looks up every source before any step runs, and Execute then
 * dispatches each step to its operation. Edited template objects sit in one shared cache filled by
 * Target, so later steps and the scene readers see earlier steps' edits, and the cache is written
 * back only at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssetsTools.NET;
using AssetsTools.NET.Extra;
using UltrakillV1.Setup.Recipe;
using UltrakillV1.Setup.Unity;

namespace UltrakillV1.Setup.Pipeline
{
    /// <summary>
    /// The mod builder: decodes ULTRAKILL's bundles in memory, pours their
    /// contents into the compiled template's object shells, and rewrites the
    /// serialized file into a compressed bundle.
    /// </summary>
    public sealed class AssetBuilder
    {
        /// <summary>
        /// Edited template objects keyed by path id. Target fills this lazily, so every step that
        /// touches a given id edits the same field tree, and Run writes each entry back into the
        /// template before packing. Reading an object through Target also places it here, so it is
        /// rewritten even when nothing changed it.
        /// </summary>
        private readonly Dictionary<long, AssetTypeValueField> _overrides = new Dictionary<long, AssetTypeValueField>();
        /// <summary>
        /// Source objects found by ResolveAll for each step's Source; the next map holds those for
        /// its Glow. An optional step whose lookup failed has no entry, which Get and SkillIcon
        /// turn into a version error.
        /// </summary>
        private readonly Dictionary<RecipeStep, Resolved> _resolved = new Dictionary<RecipeStep, Resolved>();
        private readonly Dictionary<RecipeStep, Resolved> _resolvedGlow = new Dictionary<RecipeStep, Resolved>();

        /// <summary>
        /// Per-build state set by Build and Run. Calls to Build on one instance must not overlap,
        /// since they share these fields.
        /// </summary>
        private Recipe.Recipe _recipe;
        private SourceBundles _sources;
        private AssetsManager _manager;
        private AssetsFileInstance _template;
        private BuildProgress _progress;
        private BuildResult _result;

        /// <summary>
        /// Returns a result rather than throwing. Success is set only when Run finishes.
        /// Cancellation, SetupException and any other exception each fill ErrorKey and ErrorDetail
        /// instead. A null progress is replaced by a fresh BuildProgress, so Log and Report calls
        /// need no null checks.
        /// </summary>
        public BuildResult Build(Recipe.Recipe recipe, string gameFolder, string outputPath, BuildProgress progress)
        {
            _recipe = recipe;
            _progress = progress ?? new BuildProgress();
            _result = new BuildResult();
            try
            {
                Run(gameFolder, outputPath);
                _result.Success = true;
            }
            catch (OperationCanceledException)
            {
                _result.ErrorKey = "setup.error.cancelled";
                _result.ErrorDetail = "Cancelled";
            }
            catch (SetupException ex)
            {
                _result.ErrorKey = ex.Key;
                // The user sees only the inner exception's message, while the log gets the inner
                // exception's full text, including its stack trace.
                _result.ErrorDetail = ex.Message + (ex.InnerException != null ? " (" + ex.InnerException.Message + ")" : "");
                _progress.Log("ERROR " + _result.ErrorDetail + (ex.InnerException != null ? "\n" + ex.InnerException : ""));
            }
            catch (Exception ex)
            {
                _result.ErrorKey = "setup.error.unexpected";
                _result.ErrorDetail = ex.GetType().Name + ": " + ex.Message;
                _progress.Log("ERROR " + ex);
            }
            finally
            {
                // Runs on success and failure alike. It releases the game bundles and every file
                // the manager loaded, and it empties the caches so a later Build starts with none
                // of this build's objects.
                _sources?.Dispose();
                _manager?.UnloadAll(true);
                _overrides.Clear();
                _resolved.Clear();
                _resolvedGlow.Clear();
            }
            return _result;
        }

        // Match the game's files, resolve every source once, then run the
        // recipe's steps, then pack the result.
        private void Run(String gameFolder, String outputPath)
        {
            // Progress runs from 0.01 here, through 0.02 to 0.15 while resolving and 0.15 to 0.90
            // across the steps, to 0.92 for writing.
            _progress.Report(0.01, "stage.check");
            String templatePath = _recipe.PathOf(_recipe.TemplateFile);
            if (!File.Exists(templatePath))
                throw new SetupException("setup.error.template", "Template bundle missing: " + templatePath);
            // When the recipe records no hash, the template is accepted whatever its contents.
            String templateHash = SourceBundles.Sha256(File.ReadAllBytes(templatePath));
            if (!String.IsNullOrEmpty(_recipe.TemplateSha256) && templateHash != _recipe.TemplateSha256)
                throw new SetupException("setup.error.template", "Template bundle damaged (checksum mismatch)");

            String folder = SourceBundles.AddressablesFolder(gameFolder);
            if (!Directory.Exists(folder))
                throw new SetupException("setup.error.gamefiles", "ULTRAKILL data folder not found: " + folder);
            _sources = new SourceBundles(folder);
            // Every bundle the recipe names must exist before any is read, so a missing one fails
            // early and is reported by name.
            foreach (KeyValuePair<String, (String File, String GameFile)> meta in _recipe.Bundles)
                if (!File.Exists(_sources.BundlePath(meta.Value.File)))
                    throw new SetupException("setup.error.gamefiles", "ULTRAKILL file missing: " + meta.Value.File);
            // The Unity version comes from the first recipe bundle. An empty bundle list or an
            // unreadable file ends as a game-files error, while a version different from the
            // recipe's only adds a warning.
            try { _result.GameUnityVersion = _sources.UnityVersion(_recipe.Bundles.Values.First().File); }
            catch (Exception ex) { throw new SetupException("setup.error.gamefiles", "Cannot read ULTRAKILL's files", ex); }
            if (!String.IsNullOrEmpty(_recipe.GameUnityVersion) && _result.GameUnityVersion != _recipe.GameUnityVersion)
                _result.Warnings.Add("ULTRAKILL uses Unity " + _result.GameUnityVersion + ", the recipe was made with " + _recipe.GameUnityVersion);

            _manager = new AssetsManager();
            // The template bundle is loaded with unpacking requested. Its first serialized file
            // becomes _template, the one every step edits, and its dependencies are not loaded.
            BundleFileInstance templateBundle = _manager.LoadBundleFile(templatePath, true);
            _template = _manager.LoadAssetsFileFromBundle(templateBundle, 0, false);
            // Every source is looked up before any step runs, so a missing object for a required
            // step stops the build before any template object is edited.
            ResolveAll();

            // References to copied objects map to their targets, both by the
            // source bundle's CAB name and by the recorded game file name.
            ReferenceMap references = new ReferenceMap();
            // Only copy steps add entries. The CAB key uses the path id where the object was
            // actually found, which differs from the recorded one when Resolve fell back to a
            // search. The game-file key uses the recorded id.
            foreach (KeyValuePair<RecipeStep, Resolved> step in _resolved)
            {
                if (step.Key.Op != "copy") continue;
                references.Add(_sources.CabName(step.Value.Bundle), step.Value.Info.PathId, step.Key.Target);
                String gameFile = _recipe.Bundles[step.Key.Source.Bundle].GameFile;
                if (!String.IsNullOrEmpty(gameFile))
                    references.Add(gameFile, step.Key.Source.PathId, step.Key.Target);
            }

            // Unmapped references fall back to matching a copy by type, name
            // and signature rather than the path id alone.
            Dictionary<(String Type, String Name, String Signature), long> byDescription = new Dictionary<(String, String, String), long>();
            // When two copy steps share a type, name and signature, the later step's target wins.
            foreach (RecipeStep step in _recipe.Steps)
                if (step.Op == "copy" && step.Source != null)
                    byDescription[(step.Source.Type, step.Source.Name, step.Source.Signature)] = step.Target;
            // Called for a reference the map cannot resolve. It finds the recipe bundle whose CAB
            // name matches, ignoring case, reads the referenced object there and returns the
            // target of the copy step with the same type, name and signature. It returns null when
            // no bundle matches, the object is absent or no copy step matches.
            references.Fallback = (cab, pathId) =>
            {
                foreach (String bundle in _recipe.Bundles.Values.Select(m => m.File))
                    if (String.Equals(_sources.CabName(bundle), cab, StringComparison.OrdinalIgnoreCase))
                    {
                        AssetFileInfo info = _sources.Info(bundle, pathId);
                        if (info == null) return null;
                        AssetClassID type = (AssetClassID)info.TypeId;
                        AssetTypeValueField field = _sources.Read(bundle, info);
                        return byDescription.TryGetValue((type.ToString(), field["m_Name"].AsString, Signatures.Of(type, field)), out long target) ? target : (long?)null;
                    }
                return null;
            };

            int done = 0;
            foreach (RecipeStep step in _recipe.Steps)
            {
                // Cancellation is checked before each step, and both exception filters below
                // exclude it, so it always reaches Build.
                _progress.Cancel.ThrowIfCancellationRequested();
                // Example: with 40 steps, the eleventh step reports 0.15 + 0.75 × 10 / 40 =
                // 0.3375, and the last reports 0.15 + 0.75 × 39 / 40.
                _progress.Report(0.15 + 0.75 * done++ / _recipe.Steps.Count, "stage." + StageOf(step.Op));
                try { Execute(step, references); }
                catch (Exception ex) when (step.Optional && !(ex is OperationCanceledException))
                {
                    _result.SkippedOptional++;
                    _result.Warnings.Add(step.Op + " " + step.Label + " skipped: " + ex.Message);
                    _progress.Log($"WARN optional {step.Op} {step.Label} failed: {ex}");
                }
                catch (Exception ex) when (!(ex is SetupException) && !(ex is OperationCanceledException))
                    { throw new SetupException("setup.error.convert", step.Op + " " + step.Label + " failed", ex); }
            }

            _progress.Report(0.92, "stage.write");
            // Only objects that went through Target get new data; all others keep their original
            // serialized bytes.
            foreach (KeyValuePair<long, AssetTypeValueField> pair in _overrides)
                _template.file.GetAssetInfo(pair.Key).SetNewData(pair.Value);
            // The edited serialized file is set on the bundle's first directory entry, so that
            // Write serializes it in place of the original bytes.
            templateBundle.file.BlockAndDirInfo.DirectoryInfos[0].SetNewData(_template.file);
            // The bundle is first written uncompressed to a temporary file beside the output, then
            // read back and packed with LZ4 into the output path. The temporary file is deleted
            // even when writing fails, and a failed delete is ignored.
            String raw = outputPath + ".raw";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
                using (AssetsFileWriter writer = new AssetsFileWriter(raw)) templateBundle.file.Write(writer, 0);
                AssetBundleFile bundle = new AssetBundleFile();
                using (AssetsFileReader reader = new AssetsFileReader(File.OpenRead(raw)))
                {
                    bundle.Read(reader);
                    using (AssetsFileWriter writer = new AssetsFileWriter(outputPath))
                        bundle.Pack(writer, AssetBundleCompressionType.LZ4);
                    bundle.Close();
                }
            }
            catch (IOException ex) { throw new SetupException("setup.error.write", "Cannot write the generated bundle: " + ex.Message, ex); }
            finally { try { File.Delete(raw); } catch (IOException) { } }
            // The size is truncated to whole KB, so 2,500,000 bytes logs as 2441 KB.
            _progress.Log(String.Format("Wrote {0} ({1} KB); {2} source objects differ from the recipe's ULTRAKILL version, {3} optional steps skipped",
                outputPath, new FileInfo(outputPath).Length / 1024, _result.ChangedSources, _result.SkippedOptional));
        }

        /// <summary>
        /// Maps an op to its progress stage key. Every op not listed, including portraits, 3D
        /// portraits and pickup icons, reports the image stage.
        /// </summary>
        private static String StageOf(String op)
        {
            switch (op)
            {
                case "copy": return "copy";
                case "sound": return "sound";
                case "bake": return "mesh";
                default: return "image";
            }
        }

        /// <summary>
        /// Fills both resolved maps. Progress is reported on every sixteenth step, using the count
        /// after incrementing: with 32 steps it shows 0.02 + 0.13 × 1 / 32, then 0.02 + 0.13 × 17 /
        /// 32.
        /// </summary>
        private void ResolveAll()
        {
            int done = 0;
            foreach (RecipeStep step in _recipe.Steps)
            {
                _progress.Cancel.ThrowIfCancellationRequested();
                if (done++ % 16 == 0) _progress.Report(0.02 + 0.13 * done / _recipe.Steps.Count, "stage.read");
                try
                {
                    if (step.Source != null)
                        _resolved[step] = Resolve(step.Source, step.Op == "copy" || step.Op == "sound");
                    if (step.Glow != null)
                        _resolvedGlow[step] = Resolve(step.Glow, false);
                }
                catch (SetupException) when (step.Optional) { /* the step reports it */ }
            }
        }

        // The recorded path id first; otherwise any object of the same type,
        // name and signature. Content that differs from the recipe's is used
        // as-is and only noted.
        private Resolved Resolve(SourceRef source, bool withResource)
        {
            // The bundle key must be one the recipe declares.
            if (!_recipe.Bundles.TryGetValue(source.Bundle, out (String File, String GameFile) meta))
                throw new SetupException("setup.error.recipe", "Unknown bundle key " + source.Bundle);
            // The recipe stores the type by its enum name.
            AssetClassID type = (AssetClassID)Enum.Parse(typeof(AssetClassID), source.Type);
            AssetFileInfo info;
            try { info = _sources.Info(meta.File, source.PathId); }
            catch (Exception ex) { throw new SetupException("setup.error.gamefiles", "Cannot read " + meta.File, ex); }
            AssetTypeValueField field = null;
            // The object at the recorded path id is used only if its type id, signature and m_Name
            // all match.
            if (info != null && info.TypeId == (int)type)
            {
                field = _sources.Read(meta.File, info);
                if (Signatures.Of(type, field) != source.Signature || field["m_Name"].AsString != source.Name) field = null;
            }
            if (field == null)
            {
                // The fallback scans every object of that type in the bundle's first file and
                // takes the first whose name and signature match, adding a warning with the path
                // id where it was found. With no match, the game version is reported as different.
                foreach (AssetFileInfo candidate in _sources.File0(meta.File).file.GetAssetsOfType(type))
                {
                    AssetTypeValueField read = _sources.Read(meta.File, candidate);
                    if (read["m_Name"].AsString == source.Name && Signatures.Of(type, read) == source.Signature)
                    {
                        info = candidate;
                        field = read;
                        _result.Warnings.Add($"{source} found at path id {candidate.PathId}");
                        break;
                    }
                }
                if (field == null)
                    throw new SetupException("setup.error.version", $"{source} not found in your ULTRAKILL files (different game version?)");
            }
            // The content hash is compared only when the recipe holds one. A mismatch is counted
            // and logged, but the object is still used.
            if (!String.IsNullOrEmpty(source.Sha256) && ContentHash(meta.File, info, field, withResource) != source.Sha256)
            {
                _result.ChangedSources++;
                _progress.Log($"NOTE {source}: content differs from the recipe's ULTRAKILL version (structure matches, using it)");
            }
            return new Resolved { Bundle = meta.File, Info = info, Field = field };
        }

        // Raw object bytes plus resource bytes, so a bundle updated in place (new
        // content, same offsets) is told apart from the recipe's ULTRAKILL version.
        public static String ContentHash(SourceBundles sources, String bundle, AssetFileInfo info, AssetTypeValueField field, bool withResource)
        {
            byte[] bytes = sources.RawBytes(bundle, info);
            byte[] resource = Array.Empty<byte>();
            if (withResource)
            {
                // m_StreamData is checked first and m_Resource second. When both are absent or
                // have size zero, the resource stays empty and only the object's own bytes are
                // hashed.
                AssetTypeValueField stream = field["m_StreamData"], legacy = field["m_Resource"];
                if (!stream.IsDummy && stream["size"].AsULong > 0)
                    resource = sources.ReadResource(bundle, stream["path"].AsString, (long)stream["offset"].AsULong, (long)stream["size"].AsULong);
                else if (!legacy.IsDummy && legacy["m_Size"].AsULong > 0)
                    resource = sources.ReadResource(bundle, legacy["m_Source"].AsString, (long)legacy["m_Offset"].AsULong, (long)legacy["m_Size"].AsULong);
            }
            return SourceBundles.Sha256(bytes, resource);
        }

        /// <summary>
        /// Instance shortcut that uses this build's sources.
        /// </summary>
        private String ContentHash(String bundle, AssetFileInfo info, AssetTypeValueField field, bool withResource)
        { return ContentHash(_sources, bundle, info, field, withResource); }

        /// <summary>
        /// Throws when ResolveAll left no entry, which happens when the step has no Source or when
        /// its optional lookup failed.
        /// </summary>
        private Resolved Get(RecipeStep step)
        {
            if (!_resolved.TryGetValue(step, out Resolved resolved))
                throw new SetupException("setup.error.version", "Source of " + step.Label + " not found");
            return resolved;
        }

        /// <summary>
        /// Returns the cached tree when there is one, so several steps edit the same object.
        /// Otherwise it reads the object from the template and caches it. An unknown path id fails
        /// with a template error.
        /// </summary>
        private AssetTypeValueField Target(long pathId)
        {
            if (_overrides.TryGetValue(pathId, out AssetTypeValueField field)) return field;
            AssetFileInfo info = _template.file.GetAssetInfo(pathId);
            if (info == null) throw new SetupException("setup.error.template", "Template object " + pathId + " missing");
            field = _manager.GetBaseField(_template, info);
            _overrides[pathId] = field;
            return field;
        }

        /// <summary>
        /// Reads the type from the template's object list directly, not through the cache.
        /// </summary>
        private AssetClassID TargetType(long pathId)
        { return (AssetClassID)_template.file.GetAssetInfo(pathId).TypeId; }

        private void Execute(RecipeStep step, ReferenceMap references)
        {
            switch (step.Op)
            {
                case "copy": Copy(step, references); break;
                case "sound": Sound(step); break;
                case "emissiveMask": EmissiveMask(step); break;
                case "skillIcon": SkillIcon(step); break;
                case "portrait": Portrait(step); break;
                case "portrait3d": Portrait3D(step); break;
                case "bake": Bake(step); break;
                case "pickupIcon": PickupIcon(step); break;
                default: throw new SetupException("setup.error.recipe", "Unknown recipe step " + step.Op);
            }
        }

        /// <summary>
        /// Copies the source's fields into the template object, keeping what CopyRules.KeepFor
        /// lists for the target type. Object references are remapped through the reference map for
        /// the source file and its CAB name. After the copy, stream data is inlined from the source
        /// bundle and then Downgrade is applied, in that order.
        /// </summary>
        private void Copy(RecipeStep step, ReferenceMap references)
        {
            Resolved source = Get(step);
            AssetClassID targetType = TargetType(step.Target);
            AssetTypeValueField target = Target(step.Target);
            FieldCopier copier = new FieldCopier
            {
                Keep = CopyRules.KeepFor(targetType),
                RemapPPtr = references.For(_sources.File0(source.Bundle).file, _sources.CabName(source.Bundle))
            };
            copier.Copy(target, source.Field);
            // The copier counts references it could not map; they produce only a warning.
            if (copier.UnresolvedReferences > 0)
                _result.Warnings.Add($"{step.Label}: {copier.UnresolvedReferences} reference(s) to ULTRAKILL objects the mod doesn't use");
            CopyRules.InlineStreamData(targetType, target, source.Field, (path, offset, size) => _sources.ReadResource(source.Bundle, path, offset, size));
            CopyRules.Downgrade(targetType, target);
        }

        // Decodes the clip's FSB Vorbis resource to WAV, taking setup headers
        // from the recipe's files, and stores it in the target's script bytes.
        private void Sound(RecipeStep step)
        {
            Resolved source = Get(step);
            AssetTypeValueField resource = source.Field["m_Resource"];
            // The decoder gets the clip's raw resource bytes plus a lookup that turns a CRC into
            // the bytes of the recipe's matching setup header file, or null when the recipe lists
            // none for it.
            byte[] clip = Audio.FsbVorbisDecoder.DecodeToWav(
                _sources.ReadResource(source.Bundle, resource["m_Source"].AsString, (long)resource["m_Offset"].AsULong, (long)resource["m_Size"].AsULong),
                crc => _recipe.VorbisSetups.TryGetValue(crc, out String file) ? File.ReadAllBytes(_recipe.PathOf(file)) : null);
            Target(step.Target)["m_Script"].Value = new AssetTypeValue(clip, true);
        }

        /// <summary>
        /// Builds a mask texture from another template object, read through Target so it reflects
        /// earlier steps. A pixel keeps its colour when it passes the four thresholds and is black
        /// otherwise.
        /// </summary>
        private void EmissiveMask(RecipeStep step)
        {
            Imaging.RgbaImage bomb = Unity.TextureCodec.Decode(Target(step.Id("from")));
            Imaging.RgbaImage mask = new Imaging.RgbaImage(bomb.Width, bomb.Height);
            for (int i = 0; i < bomb.Pixels.Length; i += 4)
            {
                int r = Imaging.RgbaImage.ToByte(bomb.Pixels[i]), g = Imaging.RgbaImage.ToByte(bomb.Pixels[i + 1]);
                int b = Imaging.RgbaImage.ToByte(bomb.Pixels[i + 2]);
                // Example: (220, 150, 90) passes all four tests, since 220 − 90 = 130. (200, 150,
                // 100) fails only the last, since 200 − 100 = 100.
                bool glow = r > 180 && g > 120 && b < 110 && r - b > 110;
                mask.Pixels[i] = glow ? bomb.Pixels[i] : 0;
                mask.Pixels[i + 1] = glow ? bomb.Pixels[i + 1] : 0;
                mask.Pixels[i + 2] = glow ? bomb.Pixels[i + 2] : 0;
                // The tests use values converted by ToByte, but the colour channels are copied
                // unconverted and alpha is set to 1 on that same scale.
                mask.Pixels[i + 3] = 1;
            }
            Unity.TextureCodec.Write(Target(step.Target), mask, false);
        }

        /// <summary>
        /// Decodes the texture a sprite points to and crops out the sprite's rectangle. The texture
        /// must be in the same file, which FileID 0 denotes.
        /// </summary>
        private Imaging.RgbaImage SpriteImage(Resolved sprite)
        {
            AssetTypeValueField rd = sprite.Field["m_RD"];
            AssetTypeValueField texture = rd["texture"];
            if (texture["m_FileID"].AsInt != 0) throw new SetupException("setup.error.version", "Sprite texture in another file");
            AssetTypeValueField field = _sources.Read(sprite.Bundle, texture["m_PathID"].AsLong);
            if (field == null) throw new SetupException("setup.error.version", "Sprite texture missing");
            // The texture is read twice so InlineStreamData can fill one tree from the other, the
            // same target-and-source pairing that Copy uses.
            AssetTypeValueField decodable = _sources.Read(sprite.Bundle, texture["m_PathID"].AsLong);
            CopyRules.InlineStreamData(AssetClassID.Texture2D, decodable, field, (path, offset, size) => _sources.ReadResource(sprite.Bundle, path, offset, size));
            Imaging.RgbaImage decoded = Unity.TextureCodec.Decode(decodable);
            AssetTypeValueField rect = rd["textureRect"];
            // Rect edges are rounded to whole pixels. Since y counts from the texture's bottom,
            // rows are flipped against the decoded height: with height 512, y 100 and rect height
            // 50, the crop spans rows 362 to 412.
            int left = (int)Math.Round(rect["x"].AsFloat), right = (int)Math.Round(rect["x"].AsFloat + rect["width"].AsFloat);
            int bottom = (int)Math.Round(rect["y"].AsFloat), top = (int)Math.Round(rect["y"].AsFloat + rect["height"].AsFloat);
            return Imaging.ImageOps.Crop(decoded, left, decoded.Height - top, right, decoded.Height - bottom);
        }

        /// <summary>
        /// Loads a PNG the recipe names, or returns null when the name is empty.
        /// </summary>
        private Imaging.RgbaImage Layer(String file)
        { return String.IsNullOrEmpty(file) ? null : Imaging.RgbaImage.ReadPng(File.ReadAllBytes(_recipe.PathOf(file))); }

        /// <summary>
        /// Rotates the alpha mask, trims it to the bounding box of its content when there is any,
        /// then scales it so the longer side equals box. Example: 150×100 after trimming with box
        /// 212 gives a scale of 1.4133 and a 212×141 result. Each side is at least 1.
        /// </summary>
        private static Imaging.Mask Fit(Imaging.Mask alpha, double angle, double box)
        {
            Imaging.Mask rotated = Imaging.ImageOps.Rotate(alpha, angle);
            (int Left, int Top, int Right, int Bottom)? bounds = Imaging.ImageOps.BoundingBox(rotated);
            if (bounds != null)
                rotated = Imaging.ImageOps.Crop(rotated, bounds.Value.Left, bounds.Value.Top, bounds.Value.Right, bounds.Value.Bottom);
            double scale = box / Math.Max(rotated.Width, rotated.Height);
            return Imaging.ImageOps.Resize(rotated, Math.Max(1, (int)(rotated.Width * scale)), Math.Max(1, (int)(rotated.Height * scale)));
        }

        /// <summary>
        /// Composites onto the under layer in order: an optional blurred glow, a dark outline, the
        /// white stamp and then the over layer, each drawn over the previous one. Angle defaults to
        /// 32 and box to 212. Centering uses the canvas width for both axes, so both offsets assume
        /// a square canvas.
        /// </summary>
        private void SkillIcon(RecipeStep step)
        {
            float[] color = step.Color("color");
            double angle = step.Num("angle", 32), box = step.Num("box", 212);
            Imaging.RgbaImage canvas = Layer(step.Str("under"));
            Imaging.Mask stamp = Imaging.Mask.AlphaOf(SpriteImage(Get(step)));
            Imaging.Mask placed = Fit(stamp, angle, box);
            int size = canvas.Width;
            if (step.Glow != null)
            {
                if (!_resolvedGlow.TryGetValue(step, out Resolved glow)) throw new SetupException("setup.error.version", "Glow sprite of " + step.Label + " not found");
                Imaging.Mask glowAlpha = Imaging.Mask.AlphaOf(SpriteImage(glow));
                // The glow's box is scaled by the glow sprite's longer side over the stamp's,
                // which keeps their relative size. A 130-pixel glow against a 100-pixel stamp with
                // box 212 gets box 275.6.
                Imaging.Mask glowPlaced = Fit(glowAlpha, angle, box * Math.Max(glowAlpha.Width, glowAlpha.Height) / Math.Max(stamp.Width, stamp.Height));
                Imaging.ImageOps.AlphaComposite(canvas, Imaging.ImageOps.Tinted(Imaging.ImageOps.GaussianBlur(glowPlaced, 3), color[0] / 255f, color[1] / 255f, color[2] / 255f, 255),
                    (size - glowPlaced.Width) / 2, (size - glowPlaced.Height) / 2);
            }
            int left = (size - placed.Width) / 2, top = (size - placed.Height) / 2;
            // The outline is the placed stamp widened by a max filter of 7, drawn black at alpha
            // 200 under the white stamp at the same offset.
            Imaging.ImageOps.AlphaComposite(canvas, Imaging.ImageOps.Tinted(Imaging.ImageOps.MaxFilter(placed, 7), 0, 0, 0, 200), left, top);
            Imaging.ImageOps.AlphaComposite(canvas, Imaging.ImageOps.Tinted(placed, 1, 1, 1, 255), left, top);
            Imaging.RgbaImage over = Layer(step.Str("over"));
            if (over != null) Imaging.ImageOps.AlphaComposite(canvas, over, 0, 0);
            Unity.TextureCodec.Write(Target(step.Target), canvas, true);
        }

        /// <summary>
        /// Crops the middle half of the sprite's width and its rows from 12% to 62%, so a 400×400
        /// sprite gives columns 100 to 300 and rows 48 to 248. The crop is resized to 236×236 and
        /// drawn at (10, 14) over a blurred, tinted copy of its alpha.
        /// </summary>
        private void Portrait(RecipeStep step)
        {
            Imaging.RgbaImage original = SpriteImage(Get(step));
            int width = original.Width, height = original.Height;
            Imaging.RgbaImage cut = Imaging.ImageOps.Crop(original, (int)(width * 0.25), (int)(height * 0.12), (int)(width * 0.75), (int)(height * 0.62));
            cut = Imaging.ImageOps.Resize(cut, 236, 236);
            Imaging.RgbaImage canvas = Layer(step.Str("under"));
            float[] glow = step.Color("glow");
            // Recipe colours are given as 0 to 255 and divided by 255 here. The glow uses a blur
            // of 8 and alpha 160.
            Imaging.ImageOps.AlphaComposite(canvas, Imaging.ImageOps.Tinted(Imaging.ImageOps.GaussianBlur(Imaging.Mask.AlphaOf(cut), 8), glow[0] / 255f, glow[1] / 255f, glow[2] / 255f, 160), 10, 14);
            Imaging.ImageOps.AlphaComposite(canvas, cut, 10, 14);
            Imaging.RgbaImage over = Layer(step.Str("over"));
            if (over != null) Imaging.ImageOps.AlphaComposite(canvas, over, 0, 0);
            Unity.TextureCodec.Write(Target(step.Target), canvas, true);
        }

        /// <summary>
        /// Renders a template prefab with camera values from the step or their defaults. The scene
        /// reader shares the override cache, so it sees prefab objects as earlier steps left them.
        /// FindRoot returns 0 when the prefab is absent.
        /// </summary>
        private void Portrait3D(RecipeStep step)
        {
            Render.SceneReader scene = new Render.SceneReader(_manager, _template, _overrides);
            long root = scene.FindRoot(step.Str("prefab"));
            if (root == 0) throw new SetupException("setup.error.template", "Prefab " + step.Str("prefab") + " missing from the template");
            Imaging.RgbaImage portrait = new Render.PortraitRenderer
            {
                TargetY = step.Num("targetY", 1.4), Distance = step.Num("distance", 1.45),
                Yaw = step.Num("yaw", 32), Pitch = step.Num("pitch", -8), Fov = step.Num("fov", 28)
            }.Render(scene, root, Layer(step.Str("under")), Layer(step.Str("over")));
            Unity.TextureCodec.Write(Target(step.Target), portrait, true);
        }

        // The source mesh's vertices posed by the recipe's bone matrices and
        // blended by their skin weights, written into the target mesh's own
        // vertex layout; when fewer weights than bone indices are stored, the
        // last influence takes the remainder so the blend sums to one.
        private void Bake(RecipeStep step)
        {
            // Both meshes are template objects read through Target, so the source is the
            // template's copy as earlier steps left it.
            AssetTypeValueField source = Target(step.Id("from")), target = Target(step.Target);
            List<Render.Mat4> bones = new List<Render.Mat4>();
            // Each bone is a list of 16 numbers in column-major order. The cast requires the JSON
            // numbers to be parsed as doubles.
            foreach (Object bone in Json.MiniJson.Arr(step.Args, "bones"))
                bones.Add(Render.Mat4.FromColumnMajor(((List<Object>)bone).Select(v => (double)v).ToList()));
            Unity.MeshVertexData from = new Unity.MeshVertexData(source["m_VertexData"]), to = new Unity.MeshVertexData(target["m_VertexData"]);
            // The vertex counts must match. The target keeps its own layout, but its data is
            // replaced by a zeroed buffer of the required size, so a channel the source lacks
            // stays zero.
            if (from.VertexCount != to.VertexCount) throw new SetupException("setup.error.version", $"Mesh {step.Label}: {from.VertexCount} vertices, expected {to.VertexCount}");
            to.Data = new byte[to.RequiredSize];
            // These are the numbers of components stored per vertex for bone indices and for
            // weights.
            int influences = from.Dimension(MeshVertexData.BlendIndices), weights = from.Dimension(MeshVertexData.BlendWeight);
            double minX = Double.MaxValue, minY = Double.MaxValue, minZ = Double.MaxValue;
            double maxX = Double.MinValue, maxY = Double.MinValue, maxZ = Double.MinValue;
            (double X, double Y, double Z)[] posed = new (double, double, double)[from.VertexCount];
            for (int i = 0; i < from.VertexCount; i++)
            {
                double[] blend = new double[16];
                double applied = 0;
                // Without blend indices the loop runs once, with bone 0, and without weights the
                // first influence gets weight 1. Example: four indices with weights 0.5, 0.3, 0.1
                // give the fourth influence 1 − 0.9 = 0.1. Bones beyond the recipe's list are
                // skipped, and their weight is not added to applied.
                for (int j = 0; j < Math.Max(influences, 1); j++)
                {
                    int bone = influences > 0 ? (int)from.Get(MeshVertexData.BlendIndices, i, j) : 0;
                    double weight = weights > j ? from.Get(MeshVertexData.BlendWeight, i, j) : (j == 0 && weights == 0) ? 1 : 0;
                    if (j == influences - 1 && weights > 0 && weights < influences) weight = 1 - applied;
                    if (weight == 0 || bone >= bones.Count) continue;
                    applied += weight;
                    for (int k = 0; k < 16; k++) blend[k] += bones[bone].M[k] * weight;
                }
                // The skin matrix is the weighted sum of the bone matrices.
                Render.Mat4 skin = new Render.Mat4 { M = blend };
                for (int ch = 0; ch < to.Channels.Length; ch++)
                {
                    // Only channels present in both layouts are written.
                    if (!to.Has(ch) || !from.Has(ch)) continue;
                    int n = Math.Min(to.Dimension(ch), from.Dimension(ch));
                    if (ch == MeshVertexData.Position)
                    {
                        (double X, double Y, double Z) p = skin.Point(from.Get(MeshVertexData.Position, i, 0), from.Get(MeshVertexData.Position, i, 1), from.Get(MeshVertexData.Position, i, 2));
                        posed[i] = p;
                        to.Set(MeshVertexData.Position, i, 0, (float)p.X); to.Set(MeshVertexData.Position, i, 1, (float)p.Y); to.Set(MeshVertexData.Position, i, 2, (float)p.Z);
                        minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y); minZ = Math.Min(minZ, p.Z);
                        maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y); maxZ = Math.Max(maxZ, p.Z);
                    }
                    else if (ch == MeshVertexData.Normal || ch == MeshVertexData.Tangent)
                    {
                        (double X, double Y, double Z) n0 = skin.Vector(from.Get(ch, i, 0), from.Get(ch, i, 1), from.Get(ch, i, 2));
                        double length = Math.Sqrt(n0.X * n0.X + n0.Y * n0.Y + n0.Z * n0.Z);
                        if (length > 1e-12) n0 = (n0.X / length, n0.Y / length, n0.Z / length);
                        to.Set(ch, i, 0, (float)n0.X); to.Set(ch, i, 1, (float)n0.Y); to.Set(ch, i, 2, (float)n0.Z);
                        if (n > 3) to.Set(ch, i, 3, from.Get(ch, i, 3));
                    }
                    else
                        for (int j = 0; j < n; j++)
                            to.Set(ch, i, j, from.Get(ch, i, j));
                }
            }
            // After the new vertex bytes are written, the index buffer, index format and submeshes
            // are copied from the source. The submeshes use a FieldCopier with no rules, and all
            // bounds are then recomputed from the posed positions.
            Unity.FieldCopier.WriteBytes(target["m_VertexData"]["m_DataSize"], to.Data);
            Unity.FieldCopier.WriteBytes(target["m_IndexBuffer"], Unity.FieldCopier.ReadBytes(source["m_IndexBuffer"]));
            target["m_IndexFormat"].AsInt = source["m_IndexFormat"].AsInt;
            new Unity.FieldCopier().Copy(target["m_SubMeshes"], source["m_SubMeshes"]);
            foreach (AssetTypeValueField sub in target["m_SubMeshes"]["Array"].Children)
            {
                // firstVertex and vertexCount select which posed vertices make up each submesh's
                // box.
                int first = (int)sub["firstVertex"].AsUInt, count = (int)sub["vertexCount"].AsUInt;
                SetBounds(sub["localAABB"], posed, first, count);
            }
            SetBounds(target["m_LocalAABB"], posed, 0, posed.Length);
            CopyRules.ClearStream(target); // the values live inline again
        }

        /// <summary>
        /// Writes the centre and half-extents of the points from first through first + count − 1,
        /// clipped to the array length. Example: x ranging from −1 to 3 gives centre 1 and extent
        /// 2. An empty range gives a zero box.
        /// </summary>
        private static void SetBounds(AssetTypeValueField aabb, (double X, double Y, double Z)[] p, int first, int count)
        {
            double minX = Double.MaxValue, minY = Double.MaxValue, minZ = Double.MaxValue;
            double maxX = Double.MinValue, maxY = Double.MinValue, maxZ = Double.MinValue;
            for (int i = first; i < first + count && i < p.Length; i++)
            {
                minX = Math.Min(minX, p[i].X); minY = Math.Min(minY, p[i].Y); minZ = Math.Min(minZ, p[i].Z);
                maxX = Math.Max(maxX, p[i].X); maxY = Math.Max(maxY, p[i].Y); maxZ = Math.Max(maxZ, p[i].Z);
            }
            if (count <= 0 || minX > maxX) minX = minY = minZ = maxX = maxY = maxZ = 0;
            aabb["m_Center"]["x"].AsFloat = (float)((minX + maxX) / 2); aabb["m_Center"]["y"].AsFloat = (float)((minY + maxY) / 2); aabb["m_Center"]["z"].AsFloat = (float)((minZ + maxZ) / 2);
            aabb["m_Extent"]["x"].AsFloat = (float)((maxX - minX) / 2); aabb["m_Extent"]["y"].AsFloat = (float)((maxY - minY) / 2); aabb["m_Extent"]["z"].AsFloat = (float)((maxZ - minZ) / 2);
        }

        /// <summary>
        /// Renders a template prefab into an icon in the recipe colour. Unlike SkillIcon, the
        /// colour components are passed on as given, not divided by 255.
        /// </summary>
        private void PickupIcon(RecipeStep step)
        {
            Render.SceneReader scene = new Render.SceneReader(_manager, _template, _overrides);
            long root = scene.FindRoot(step.Str("prefab"));
            if (root == 0) throw new SetupException("setup.error.template", "Pickup prefab " + step.Str("prefab") + " missing from the template");
            float[] color = step.Color("color");
            Imaging.RgbaImage icon = new Render.PickupIconRenderer(scene).Render(root, color[0], color[1], color[2]);
            Unity.TextureCodec.Write(Target(step.Target), icon, true);
        }

        /// <summary>
        /// Records where a source object was found: the bundle file name, its object info, whose
        /// path id may differ from the recipe's, and its parsed field tree.
        /// </summary>
        private sealed class Resolved { public String Bundle; public AssetFileInfo Info; public AssetTypeValueField Field; }
    }
}
