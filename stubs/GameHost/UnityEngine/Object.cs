// Stand-in for Unity's engine (UnityEngine): Object with Unity's null-truthiness, Instantiate (deep clone) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        static readonly List<(Object target, float at)> delayed = new List<(Object, float)>();

        public virtual string name { get => objectName ?? ""; set => objectName = value; }
        /// <summary>
        /// This is the runtime's identity hash, which two live objects can share, whereas Unity
        /// gives each object its own distinct id.
        /// </summary>
        public int GetInstanceID() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null) || a.destroyed || b.destroyed) return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Does nothing here, while in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Destroys at once here, so the object reads as null straight after the call. Unity waits
        /// until the end of the current frame, and this stub does the same for Destroy(obj, 0).
        /// </summary>
        public static void Destroy(Object obj) => DestroyNow(obj);
        public static void Destroy(Object obj, float t)
        {
            if (t <= 0f) DestroyNow(obj);
            else if (Alive(obj)) delayed.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        // Runs the Destroy(obj, t) calls that are due; the host calls it once a frame (see GameObject.SendMessage).
        internal static void RunDelayedDestroys()
        {
            var due = delayed.FindAll(d => d.at <= Time.time);
            delayed.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) DestroyNow(d.target);
        }

        static void DestroyNow(Object obj)
        {
            if (!Alive(obj)) return;
            if (obj is GameObject go) go.DestroyHierarchy(true);
            else if (obj is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
            else if (obj is Component c) c.DestroyComponent();
            else { obj.destroyed = true; if (obj is ScriptableObject) Lifecycle.Call(obj, "OnDisable"); Lifecycle.Call(obj, "OnDestroy"); }
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.live)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, null, null, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, position, rotation, true);

        static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var sourceGo = original is Component oc ? oc.gameObject : (GameObject)original;
                var map = new Dictionary<Object, Object>();
                var copy = sourceGo.CloneHierarchy(map);
                copy.name = sourceGo.name + "(Clone)";
                foreach (var pair in map) if (pair.Key is Component c && !(c is Transform)) CopySerialized(c, (Component)pair.Value, map);
                var t = copy.transform;
                if (parent != null) t.SetParentRaw(parent);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                else if (parent != null && worldPositionStays) { t.position = sourceGo.transform.position; t.rotation = sourceGo.transform.rotation; }
                GameObject.Activate(copy, false);
                return map[original];
            }
            // Apart from Material, other objects are copied field by field, so the clone shares
            // lists, arrays and class instances with the original, whereas Unity copies their
            // serialized data.
            var clone = original is Material mat ? new Material(mat) : (Object)original.MemberwiseClone();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static readonly ConditionalWeakTable<Type, List<FieldInfo>> fieldCache = new ConditionalWeakTable<Type, List<FieldInfo>>();

        // As Unity does, the clone is a fresh instance into which the serialized fields are copied: for the plug-in's
        // own classes those that are public or [SerializeField]; for the engine's and game's classes here (which the
        // engine copies whole) all their own fields. Never delegates, readonly fields or generic types but List<>.
        internal static void CopySerialized(Component from, Component to, Dictionary<Object, Object> map)
        {
            var fields = fieldCache.GetValue(from.GetType(), type =>
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() != typeof(List<>)) continue;
                        if (t.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField))) list.Add(f);
                    }
                return list;
            });
            foreach (var f in fields)
            {
                var v = f.GetValue(from);
                f.SetValue(to, v == null ? null : CopyValue(v, map));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsPrimitive)
                    for (int i = 0; i < na.Length; i++) { var e = na.GetValue(i); if (e != null) na.SetValue(CopyValue(e, map), i); }
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) nl.Add(e == null ? null : CopyValue(e, map));
                return nl;
            }
            // Any other class instance stays shared between the original and the clone here,
            // whereas Unity gives the clone its own copy of a [Serializable] class.
            return v;
        }
    }

    // Calls Unity's message methods (Awake, OnEnable, ...) found by reflection, public or not, as the engine does.
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string method)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, method), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (c.Name == method && c.GetParameters().Length <= 1 && (m == null || c.GetParameters().Length == 0)) m = c;
                return cache[(type, method)] = m;
            }
        }

        internal static bool Call(object target, string method, object value = null)
        {
            var m = Find(target.GetType(), method);
            if (m == null) return false;
            try
            {
                var args = m.GetParameters().Length == 0 ? null : new[] { value };
                if (m.Invoke(target, args) is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }
    }
}
