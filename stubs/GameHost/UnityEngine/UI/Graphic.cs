// Stand-in for Unity's engine (UnityEngine.UI): Graphic, Image, RawImage, Text keeping what is read back from them; nothing is drawn.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { set { } }
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { set { } }
        public bool fillCenter { set { } }
        public bool preserveAspect { set { } }
        public float pixelsPerUnitMultiplier { set { } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { set { } }
    }

    public class Text : MaskableGraphic
    {
        /// <summary>
        /// The string is dropped and cannot be read back, while Unity's Text keeps it and shows it.
        /// </summary>
        public string text { set { } }
    }
}
