// Stand-in for Unity's engine (UnityEngine.SceneManagement): one active scene; scene loading does nothing.

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "SampleScene" };
        public static Scene GetActiveScene() => active;
    }
}
