// Stand-in for Unity's engine (UnityEngine): RectTransform with its real rect layout maths, Canvas and CanvasRenderer.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// A value set here is dropped and nothing moves, unlike Unity, where it moves the rect
        /// relative to its anchors.
        /// </summary>
        public Vector2 anchoredPosition { set { } }

        Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : Vector2.zero;
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize(), anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (cam == null) return rect.rect.Contains((Vector2)rect.InverseTransformPoint(screenPoint));
            var ray = cam.ScreenPointToRay(screenPoint);
            var n = rect.rotation * Vector3.forward;
            float denom = Vector3.Dot(n, ray.direction);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, n) / denom;
            return t >= 0f && rect.rect.Contains((Vector2)rect.InverseTransformPoint(ray.GetPoint(t)));
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// The mode is ignored here, unlike Unity, where it switches the canvas between overlay,
        /// camera and world space.
        /// </summary>
        public RenderMode renderMode { set { } }
    }

    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetColor(Color c) => color = c;
    }
}
