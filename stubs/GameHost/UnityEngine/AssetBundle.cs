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
        public T LoadAsset<T>(string name) where T : Object => null;
        public Object LoadAsset(string name) => null;
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        public string[] GetAllAssetNames() => new string[0];
        public bool Contains(string name) => false;
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        public byte[] bytes => (byte[])data.Clone();
        public string text => Encoding.UTF8.GetString(data);
    }
}
