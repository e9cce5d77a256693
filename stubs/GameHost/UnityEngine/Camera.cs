// Stand-in for Unity's engine (UnityEngine): Camera with fixed settings, projecting with real maths; nothing renders.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
        /// <summary>
        /// Field of view and aspect are fixed and cannot be set, unlike Unity's Camera; with Screen
        /// fixed at 1920 by 1080, every projection below uses these values.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect { get; } = 16f / 9f;
        public Rect pixelRect { get; } = new Rect(0f, 0f, Screen.width, Screen.height);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z == 0f ? 1e-5f : local.z;
            return new Vector3(0.5f + local.x / (z * h * aspect) * 0.5f, 0.5f + local.y / (z * h) * 0.5f, local.z);
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            pos = new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0f);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = new Vector3((pos.x * 2f - 1f) * h * aspect, (pos.y * 2f - 1f) * h, 1f);
            return new Ray(transform.position, transform.TransformDirection(dir));
        }
    }

    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }
}
