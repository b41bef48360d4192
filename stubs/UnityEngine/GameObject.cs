// Stand-in for UnityEngine (the Unity engine): GameObject (components, active state, layer, Find, SendMessage),
// MonoBehaviour (coroutines, Invoke) and Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true, mInScene;
        internal int mLayer;
        readonly Transform mTransform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            mTransform = new Transform();
            Attach(mTransform);
            if (inScene) Scene.Add(this);
        }
        internal void Attach(Component c)
        {
            c.mGameObject = this;
            mComponents.Add(c);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get { return mLayer; } set { mLayer = value; } }
        public bool activeSelf { get { return mActiveSelf; } }
        public bool activeInHierarchy {
            get { return mActiveSelf && (mTransform.mParent == null || mTransform.mParent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            bool was = activeInHierarchy;
            mActiveSelf = value;
            if (mInScene && !mDestroyed && was != activeInHierarchy) {
                if (value) Scene.Activate(this); else Scene.Deactivate(this);
            }
        }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) {
                Debug.LogError("AddComponent: " + type + " is not a component type that can be added");
                return null;
            }
            if (type == typeof(Transform)) return mTransform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                if (!rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (mInScene) {
                Scene.Register(c);
                var mb = c as MonoBehaviour;
                if (mb != null && activeInHierarchy) Scene.Awaken(mb);
            }
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in mComponents) {
                if (type.IsInstanceOfType(c) && !c.mDestroyed) return c;
            }
            return null;
        }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(string type)
        {
            var t = Scene.FindType(type);
            return t == null ? null : GetComponent(t);
        }
        public T[] GetComponents<T>() where T : Component
        {
            var l = new List<T>();
            foreach (var c in mComponents) {
                if (c is T && !c.mDestroyed) l.Add((T)c);
            }
            return l.ToArray();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            var l = new List<T>();
            Collect(this, includeInactive, l);
            return l.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> l) where T : Component
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            l.AddRange(go.GetComponents<T>());
            foreach (var ch in go.mTransform.mChildren) Collect(ch.gameObject, includeInactive, l);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool taken = false;
            if (activeInHierarchy) {
                foreach (var c in mComponents.ToArray()) {
                    var mb = c as MonoBehaviour;
                    if (!mb) continue;
                    var m = Scene.FindMessage(mb.GetType(), methodName, value);
                    if (m == null) continue;
                    taken = true;
                    var ps = m.GetParameters();
                    object[] args = ps.Length == 0 ? new object[0] : new[] { Scene.ArgFor(ps[0].ParameterType, value) };
                    Scene.Run(mb, m, args);
                }
            }
            if (!taken && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
            }
        }

        // name or "a/b" path; active objects only
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            if (rooted) name = name.Substring(1);
            int slash = name.IndexOf('/');
            string first = slash < 0 ? name : name.Substring(0, slash);
            foreach (var go in Scene.objects.ToArray()) {
                if (go.name != first || !go.activeInHierarchy || rooted && go.mTransform.mParent != null) continue;
                if (slash < 0) return go;
                var t = go.mTransform.Find(name.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool mAwoken, mOn, mStarted;

        public Coroutine StartCoroutine(IEnumerator routine) { return Scene.StartCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Scene.StopCoroutines(this, routine); }
        public void StopAllCoroutines() { Scene.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { Scene.AddInvoke(this, methodName, time); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal object mWait;
        internal float mResumeAt;
        internal bool mDone;
        internal int mLastFrame = -1;
        internal List<Coroutine> mWaiters;
    }
}
