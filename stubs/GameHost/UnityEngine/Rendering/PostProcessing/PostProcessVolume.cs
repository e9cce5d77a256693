// Stand-in for Unity's engine (UnityEngine.Rendering.PostProcessing, the post-processing package): a volume that processes nothing.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour { }
}
