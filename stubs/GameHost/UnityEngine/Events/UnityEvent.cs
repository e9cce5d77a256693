// Stand-in for Unity's engine (UnityEngine.Events): the UnityAction delegate.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
