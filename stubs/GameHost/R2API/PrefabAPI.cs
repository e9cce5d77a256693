// Stand-in for R2API's PrefabAPI (R2API.Prefab): clones a prefab under an inactive holder, so the clone stays a dormant prefab.
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        private static GameObject _holder;

        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!_holder)
            {
                _holder = new GameObject("ClonedPrefabs");
                _holder.SetActive(false);
            }
            GameObject clone = Object.Instantiate(g, _holder.transform);
            clone.name = nameToSet;
            return clone;
        }
    }
}
