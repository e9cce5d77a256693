// Stand-in for TMPro (TextMeshPro): text components and font assets; what is set on a text is not kept, and no text is laid out or drawn.
using System;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
    public enum AtlasPopulationMode { Static = 0, Dynamic = 1, DynamicOS = 2 }

    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>
        /// Builds no atlas: the asset only takes the font's name, and every sizing argument is
        /// ignored.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode, int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true)
        {
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = font ? font.name : "";
            return asset;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Values set here are dropped and cannot be read back, unlike TextMeshPro.
        /// </summary>
        public virtual string text { set { } }
        public TMP_FontAsset font { set { } }
        public float fontSize { set { } }
        public FontStyles fontStyle { set { } }
        public HorizontalAlignmentOptions horizontalAlignment { set { } }
        public VerticalAlignmentOptions verticalAlignment { set { } }
        public bool enableWordWrapping { set { } }
        public bool richText { set { } }
        public Vector4 margin { set { } }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
