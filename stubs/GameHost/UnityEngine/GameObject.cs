// Stand-in for Unity's engine (UnityEngine): GameObject keeping its real components, hierarchy, activity and messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            live.Add(this);
            Attach(new Transform());
            foreach (var t in components) AddComponent(t);
        }
        GameObject(bool register) { if (register) live.Add(this); }

        public Transform transform => components.Count > 0 ? (Transform)components[0] : null;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            Activate(this, was);
        }

        // Runs Awake/OnEnable or OnDisable on the hierarchy whose activeInHierarchy changed from `was`.
        internal static void Activate(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (now == was) return;
            foreach (var c in go.components.ToArray())
            {
                if (now) c.Enter();
                else if (c is Behaviour b && b.enabled) Lifecycle.Call(b, "OnDisable");
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject, was);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            if (c is Transform t && components.Count > 0)
            {
                var old = transform;
                old.HandOver(t);
                components[0] = t;
                old.destroyed = true;
            }
            else components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType) && componentType.IsInstanceOfType(transform)) return transform;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy) c.Enter();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => Collect<T>(false, true, false).ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = Collect<T>(true, includeInactive, false); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>() => Collect<T>(true, false, false).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(true, includeInactive, false).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(Collect<T>(true, includeInactive, false)); }
        public T GetComponentInParent<T>() { var l = Collect<T>(false, false, true); return l.Count > 0 ? l[0] : default; }

        List<T> Collect<T>(bool children, bool includeInactive, bool parents)
        {
            var found = new List<T>();
            void Add(GameObject go)
            {
                if (includeInactive || go.activeInHierarchy) foreach (var c in go.components) if (c is T t) found.Add(t);
            }
            void Down(GameObject go)
            {
                Add(go);
                foreach (var child in go.transform.children) Down(child.gameObject);
            }
            if (children) Down(this);
            else if (parents) for (var t = transform; t != null; t = t.parent) Add(t.gameObject);
            else foreach (var c in components) if (c is T t) found.Add(t);
            return found;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // No mesh is assigned to the MeshFilter here, unlike Unity, which gives each primitive
            // its built-in mesh.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader { name = "Standard" }) { name = "Default-Material" };
            // A Cylinder falls through to a BoxCollider here, whereas Unity gives its cylinder
            // primitive a CapsuleCollider.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else if (type == PrimitiveType.Plane || type == PrimitiveType.Quad) go.AddComponent<MeshCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }

        // Calls the method on every enabled component of this object, as Unity does. Host frames use
        // "Update"/"FixedUpdate"/"LateUpdate": Start runs first on components not yet started; after
        // "Update" the components' coroutines and Invoke calls are stepped and due Destroy(obj, t) calls run.
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool frame = methodName == "Update" || methodName == "FixedUpdate" || methodName == "LateUpdate";
            if (methodName == "Update") RunDelayedDestroys();
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (c.destroyed || c is Behaviour b && !b.enabled) continue;
                if (frame && c is MonoBehaviour mb && !mb.started) { mb.started = true; Lifecycle.Call(mb, "Start"); }
                received |= Lifecycle.Call(c, methodName, value);
                if (methodName == "Update" && c is MonoBehaviour m) m.StepScheduled();
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(true) { name = name, layer = layer, tag = tag, active = active };
            map[this] = copy;
            foreach (var c in components)
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = copy;
                copy.components.Add(n);
                if (c is Behaviour b) ((Behaviour)n).enabledField = b.enabled;
                map[c] = n;
            }
            var t = copy.transform;
            t.CopyFrom(transform);
            foreach (var child in transform.children) child.gameObject.CloneHierarchy(map).transform.SetParentRaw(t);
            return copy;
        }

        internal void DestroyHierarchy(bool detach)
        {
            if (destroyed) return;
            bool was = activeInHierarchy;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyHierarchy(false);
            foreach (var c in components.ToArray())
            {
                if (was && c is Behaviour b && b.enabled) Lifecycle.Call(c, "OnDisable");
                if (c.awoken) Lifecycle.Call(c, "OnDestroy");
                c.destroyed = true;
            }
            destroyed = true;
            live.Remove(this);
            if (detach && transform.parent != null) transform.parent.children.Remove(transform);
        }
    }
}
