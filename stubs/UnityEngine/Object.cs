// Stand-in for UnityEngine (the Unity engine): Object (names, instance ids, destroyed objects equal to null,
// Instantiate as a deep copy of a GameObject tree, Destroy at the end of the frame), Component, Behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int sNextId;
        [NonSerialized] int mId = Interlocked.Increment(ref sNextId);
        [NonSerialized] internal bool mDestroyed;
        [NonSerialized] string mName = "";

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return mName; }
        internal virtual void SetName(string n) { mName = n ?? ""; }
        internal virtual bool IsAlive() { return !mDestroyed; }

        public int GetInstanceID() { return mId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return mId; }
        public override bool Equals(object o) { return (o == null || o is Object) && Same(this, o as Object); }

        static bool Same(Object a, Object b)
        {
            if ((object)a == null) return (object)b == null || !b.IsAlive();
            if ((object)b == null) return !a.IsAlive();
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public static implicit operator bool(Object o) { return (object)o != null && o.IsAlive(); }

        public static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject;
            var comp = original as Component;
            if (go == null && comp == null) {
                // Here an asset that is neither a GameObject nor a Component gets a shallow
                // memberwise copy. Reference-typed fields stay shared with the original and the
                // name is kept unchanged. Unity instead copies such objects through serialization
                // and appends (Clone) to the name.
                var copy = (Object)original.MemberwiseClone();
                copy.mDestroyed = false;
                copy.mId = Interlocked.Increment(ref sNextId);
                return copy;
            }
            var src = go ?? comp.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = Cloner.CloneTree(src, map);
            clone.name = src.name + "(Clone)";
            var t = clone.transform;
            t.mLocalPosition = src.transform.position;
            t.mLocalRotation = src.transform.rotation;
            Scene.AddTree(clone);
            if (clone.activeSelf) Scene.Activate(clone);
            return go != null ? clone : map[comp];
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj) Scene.ScheduleDestroy(obj, t);
        }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyImmediate(Object obj)
        {
            if (obj) Scene.DestroyNow(obj);
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Scene.objects.ToArray()) {
                if (!go || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject mGameObject;

        internal override string GetName() { return mGameObject != null ? mGameObject.name : base.GetName(); }
        internal override void SetName(string n) { if (mGameObject != null) mGameObject.name = n; else base.SetName(n); }
        internal override bool IsAlive() { return !mDestroyed && mGameObject != null; }

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject != null ? mGameObject.transform : null; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }

        // Unity 4 shortcut properties
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled {
            get { return m_Enabled; }
            set {
                if (m_Enabled == value) return;
                m_Enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && IsAlive()) Scene.EnabledChanged(mb);
            }
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool mDone;
        public bool isDone { get { return mDone; } }
    }

    // Deep copy of a GameObject tree with Unity's serialization rules (see Object.Instantiate).
    static class Cloner
    {
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneGo(src, null, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map);
            return root;
        }

        static GameObject CloneGo(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, false);
            go.mActiveSelf = src.mActiveSelf;
            go.mLayer = src.mLayer;
            map[src] = go;
            foreach (var c in src.mComponents) {
                if (c is Transform) {
                    var st = (Transform)c;
                    go.transform.mLocalPosition = st.mLocalPosition;
                    go.transform.mLocalRotation = st.mLocalRotation;
                    go.transform.mLocalScale = st.mLocalScale;
                    map[c] = go.transform;
                    continue;
                }
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            if (parent != null) go.transform.AttachTo(parent);
            foreach (var ch in src.transform.mChildren.ToArray()) CloneGo(ch.gameObject, go.transform, map, pairs);
            return go;
        }

        internal static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    object v;
                    if (Convert(f.GetValue(src), f.FieldType, map, out v)) f.SetValue(dst, v);
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Here arrays and lists are accepted at any nesting depth, so a field such as int[][]
            // or List<List<int>> is copied. Unity's serializer skips nested arrays and lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
            return t.Namespace == "UnityEngine" && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Converts a field value for the copy; false when Unity would not serialize the field.
        static bool Convert(object v, Type t, Dictionary<Object, Object> map, out object r)
        {
            r = v;
            if (!Serializable(t)) return false;
            // Here a null field of a serializable class type stays null in the copy. Unity's
            // serializer instead fills such a field with a new default instance.
            if (v == null || t.IsValueType || t == typeof(string)) return true;
            var o = v as Object;
            if (o != null) {
                Object m;
                if (map.TryGetValue(o, out m)) r = m;
                return true;
            }
            if (t.IsArray) {
                var a = (Array)v;
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) {
                    object e;
                    Convert(a.GetValue(i), et, map, out e);
                    na.SetValue(e, i);
                }
                r = na;
                return true;
            }
            if (v is IList) {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) {
                    object e;
                    Convert(x, et, map, out e);
                    nl.Add(e);
                }
                r = nl;
                return true;
            }
            try {
                r = Activator.CreateInstance(v.GetType(), true);
            } catch (MissingMethodException) {
                return true;
            }
            CopyFields(v, r, v.GetType(), map);
            return true;
        }
    }
}
