// Stand-in for Unity's engine (UnityEngine): AssetBundle opens a UnityFS file but decodes no assets (LoadAsset gives null); TextAsset.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                var head = new byte[7];
                using (var f = File.OpenRead(path)) if (f.Read(head, 0, 7) == 7 && Encoding.ASCII.GetString(head) == "UnityFS") return new AssetBundle { name = Path.GetFileName(path) };
            }
            catch (IOException) { }
            catch (System.UnauthorizedAccessException) { }
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }
        /// <summary>
        /// Always null, and GetAllAssetNames is always empty; Unity's bundle returns its stored
        /// assets.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => null;
        public string[] GetAllAssetNames() => new string[0];
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
    }
}
