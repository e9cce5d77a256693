// Stand-in for Unity's engine (UnityEngine): Time as statics; the host advances time and deltaTime.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; } = 1f / 60f;
        public static float fixedTime { get; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime { get; }
        public static float unscaledDeltaTime { get; } = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
    }
}
