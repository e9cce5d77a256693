// Stand-in for Unity's engine (UnityEngine): Font and FontStyle; no glyphs are rendered.
namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public sealed class Font : Object { }
}
