// Stand-in for Unity's engine (UnityEngine): Component and Behaviour, living on a real GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }

        // Awake once, then OnEnable, when the component becomes active in the hierarchy.
        internal void Enter()
        {
            if (destroyed) return;
            if (!awoken) { awoken = true; Lifecycle.Call(this, "Awake"); }
            if (!destroyed && this is Behaviour b && b.enabled && go.activeInHierarchy) Lifecycle.Call(this, "OnEnable");
        }

        internal void DestroyComponent()
        {
            if (go.activeInHierarchy && this is Behaviour b && b.enabled) Lifecycle.Call(this, "OnDisable");
            if (awoken) Lifecycle.Call(this, "OnDestroy");
            destroyed = true;
            go.components.Remove(this);
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                if (go == null || !go.activeInHierarchy) return;
                if (value) Enter();
                else Lifecycle.Call(this, "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
    }
}
