// Stand-in for Unity's engine (UnityEngine.Rendering.PostProcessing, the post-processing package): a volume, here only so that the namespace the plug-in imports exists.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour { }
}
