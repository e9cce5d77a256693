// Stand-in for Unity's engine (UnityEngine.UI): Slider, CanvasScaler and LayoutElement; a value set on them is not kept.
namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public RectTransform fillRect { get; }
        public float minValue { get; }
        public float maxValue { get; } = 1f;
        public float value { set { } }
    }

    public class CanvasScaler : MonoBehaviour { }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { set { } }
    }
}
