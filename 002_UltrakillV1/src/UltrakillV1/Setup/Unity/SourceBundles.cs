/*
 * Opens Unity bundle files under one root folder through a single AssetsTools.NET manager and
 * reads assets out of them. Each bundle, and the first serialized file inside it, is loaded on
 * first request and cached by its relative path. Every reader method calls File0 or Bundle itself,
 * so callers never have to load anything first. RawBytes and ReadResource seek a shared stream
 * reader and read under a lock on it. Dispose unloads everything through the manager and empties
 * both caches, so objects returned earlier should not be used after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AssetsTools.NET;
using AssetsTools.NET.Extra;

namespace UltrakillV1.Setup.Unity
{
    /// <summary>
    /// The source game's addressableassets folder opened read-only through AssetsTools.NET.
    /// </summary>
    public sealed class SourceBundles : IDisposable
    {
        public string Root { get; }

        /// <summary>
        /// This one manager owns every loaded bundle and assets file, and Dispose releases them all
        /// through it.
        /// </summary>
        private readonly AssetsManager _manager = new AssetsManager();
        /// <summary>
        /// Keys are the caller's relative paths compared ignoring case, so "a/B" and "A/b" share
        /// one entry, while "a/b" and "a\b" are separate keys even when they resolve to the same
        /// file.
        /// </summary>
        private readonly Dictionary<string, BundleFileInstance> _bundles =
            new Dictionary<string, BundleFileInstance>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only the first serialized file of each bundle, under the same relative-path key as
        /// the bundle.
        /// </summary>
        private readonly Dictionary<string, AssetsFileInstance> _files =
            new Dictionary<string, AssetsFileInstance>(StringComparer.OrdinalIgnoreCase);

        public SourceBundles(string addressablesRoot)
        {
            Root = addressablesRoot;
        }

        public static string AddressablesFolder(string gameFolder)
        {
            return Path.Combine(gameFolder, "ULTRAKILL_Data", "StreamingAssets", "aa", "StandaloneWindows64");
        }

        public string BundlePath(string relative)
        {
            // GetFullPath resolves ".." segments before the containment check, so "../x" ends up
            // above Root and is rejected.
            var full = Path.GetFullPath(Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar)));
            // A separator is appended to the root so that a sibling folder such as "RootOther"
            // does not pass as lying inside "Root".
            if (!full.StartsWith(Path.GetFullPath(Root).TrimEnd(Path.DirectorySeparatorChar)
                + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Bundle path outside the game folder: " + relative);
            return full;
        }

        public BundleFileInstance Bundle(string relative)
        {
            BundleFileInstance instance;
            if (!_bundles.TryGetValue(relative, out instance))
            {
                var path = BundlePath(relative);
                if (!File.Exists(path)) throw new FileNotFoundException("ULTRAKILL file not found", path);
                // No unpacking is requested, so the bundle is opened as stored.
                instance = _manager.LoadBundleFile(path, unpackIfPacked: false);
                _bundles[relative] = instance;
            }
            return instance;
        }

        public AssetsFileInstance File0(string relative)
        {
            AssetsFileInstance file;
            if (_files.TryGetValue(relative, out file)) return file;
            var bundle = Bundle(relative);
            // Takes the first directory entry that is a serialized assets file and skips the
            // others, such as resource entries.
            for (int i = 0; i < bundle.file.BlockAndDirInfo.DirectoryInfos.Count; i++)
            {
                if (!bundle.file.IsAssetsFile(i)) continue;
                // loadDeps is false, so the file's dependencies are not loaded along with it.
                file = _manager.LoadAssetsFileFromBundle(bundle, i, loadDeps: false);
                _files[relative] = file;
                return file;
            }
            // Nothing is cached on this path, so every later call scans the bundle again and
            // throws again.
            throw new InvalidDataException("No serialized file in " + relative);
        }

        /// <summary>The name of the bundle's first serialized file, or null if it has none.</summary>
        public string CabName(string relative)
        {
            var bundle = Bundle(relative);
            for (int i = 0; i < bundle.file.BlockAndDirInfo.DirectoryInfos.Count; i++)
                if (bundle.file.IsAssetsFile(i)) return bundle.file.GetFileName(i);
            return null;
        }

        public string UnityVersion(string relative)
        {
            return File0(relative).file.Metadata.UnityVersion;
        }

        public AssetFileInfo Info(string relative, long pathId)
        {
            return File0(relative).file.GetAssetInfo(pathId);
        }

        public AssetTypeValueField Read(string relative, long pathId)
        {
            var file = File0(relative);
            var info = file.file.GetAssetInfo(pathId);
            // An unknown pathId gives null here instead of an exception.
            return info == null ? null : _manager.GetBaseField(file, info);
        }

        public AssetTypeValueField Read(string relative, AssetFileInfo info)
        {
            // info must come from this same file, because its offsets are read against
            // File0(relative).
            return _manager.GetBaseField(File0(relative), info);
        }

        public IList<AssetFileInfo> Objects(string relative)
        {
            return File0(relative).file.AssetInfos;
        }

        /// <summary>The asset's exact on-disk bytes.</summary>
        public byte[] RawBytes(string relative, AssetFileInfo info)
        {
            var file = File0(relative);
            // The reader is shared with every later parse — read under its lock.
            lock (file.file.Reader)
            {
                // The absolute offset adds the file's data start to the asset's own offset.
                file.file.Reader.Position = info.GetAbsoluteByteOffset(file.file);
                return file.file.Reader.ReadBytes((int)info.ByteSize);
            }
        }

        /// <summary>Bytes of a .resource inside the bundle: the file name of the
        /// <c>archive:/…</c> reference picks the bundle entry, and the offset/size are
        /// relative to that entry.</summary>
        public byte[] ReadResource(string relative, string archivePath, long offset, long size)
        {
            if (size <= 0) return Array.Empty<byte>();
            // Only the last path segment is kept: "archive:/folder/name.resource" becomes
            // "name.resource", which is then looked up as a bundle entry.
            var name = Path.GetFileName(archivePath.Replace("archive:/", "")
                .Replace('/', Path.DirectorySeparatorChar));
            var bundle = Bundle(relative);
            var index = bundle.file.GetFileIndex(name);
            if (index < 0) throw new InvalidDataException("Resource " + name + " not in " + relative);
            bundle.file.GetFileRange(index, out var blockOffset, out var blockLength);
            // Example: if blockLength is 1000, offset 900 and size 200, then 900 + 200 = 1100
            // exceeds 1000 and the read is rejected.
            if (offset < 0 || offset + size > blockLength)
                throw new InvalidDataException("Resource range outside " + name);
            var reader = bundle.file.DataReader;
            // The bundle's data reader is shared the same way, so it is also positioned and read
            // under a lock.
            lock (reader)
            {
                reader.Position = blockOffset + offset;
                return reader.ReadBytes((int)size);
            }
        }

        public static string Sha256(params byte[][] parts)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // The parts are hashed as one continuous stream, so ("ab","c") and ("a","bc") give
                // the same hash.
                foreach (var part in parts) sha.TransformBlock(part, 0, part.Length, null, 0);
                sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                // Gives 64 lowercase hex characters with no separators.
                return BitConverter.ToString(sha.Hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public void Dispose()
        {
            _manager.UnloadAll(true);
            _bundles.Clear();
            _files.Clear();
        }
    }
}
