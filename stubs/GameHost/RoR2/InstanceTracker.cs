// Stand-in for the game (RoR2): InstanceTracker lists live instances of a tracked type; PurchaseInteraction, MissileUtils and ObjectTransformCurve as the plug-in reads them.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class InstanceTracker
    {
        private static class Store<T> { internal static readonly List<T> List = new List<T>(); }

        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => Store<T>.List;
        public static void Add<T>(T instance) where T : MonoBehaviour => Store<T>.List.Add(instance);
        public static void Remove<T>(T instance) where T : MonoBehaviour => Store<T>.List.Remove(instance);
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        private void OnEnable() => InstanceTracker.Add(this);
        private void OnDisable() => InstanceTracker.Remove(this);
    }

    public static class MissileUtils
    {
        // The game's extra-missile item: each stack past the first adds half the damage.
        public static float GetMoreMissileDamageMultiplier(int itemCount) => itemCount > 0 ? 0.5f + 0.5f * itemCount : 1f;
    }

    public class ObjectTransformCurve : MonoBehaviour { }
}
