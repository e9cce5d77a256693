// Stand-in for Unity's engine (UnityEngine.UI): Slider keeping its value in range; CanvasScaler and LayoutElement keeping their settings.
namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        float current;
        public RectTransform fillRect { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class CanvasScaler : MonoBehaviour { }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
    }
}
