// Stand-in for Unity's engine (UnityEngine.Events): the UnityAction delegate, here only so that the namespace the plug-in imports exists.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
