// Stand-in for UnityEngine (the Unity engine): the scene and the script life cycle — Awake, OnEnable, Start, Update,
// LateUpdate, OnGUI, OnDisable, OnDestroy called by reflection as Unity does; coroutines, Invoke timers, deferred
// Destroy. Driven by Host.Frame(); internal to the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<Timer> sInvokes = new List<Timer>();
        static readonly List<KeyValuePair<Object, float>> sDestroys = new List<KeyValuePair<Object, float>>();
        static List<Action> sNextFrame = new List<Action>();

        class Timer { public MonoBehaviour mb; public string name; public float at; }

        class Methods
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationPause;
        }
        static readonly Dictionary<Type, Methods> sMethods = new Dictionary<Type, Methods>();
        static readonly Dictionary<Tuple<Type, string, Type>, MethodInfo> sMessages = new Dictionary<Tuple<Type, string, Type>, MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // the most-derived declared method of that name (public or not), as Unity finds its messages
        static IEnumerable<MethodInfo> Chain(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (var m in t.GetMethods(Declared)) {
                    if (m.Name == name && !m.IsGenericMethodDefinition) yield return m;
                }
            }
        }
        static MethodInfo Find(Type t, string name, int argc)
        {
            return Chain(t, name).FirstOrDefault(m => m.GetParameters().Length == argc);
        }
        static Methods Of(Type t)
        {
            Methods m;
            if (!sMethods.TryGetValue(t, out m)) {
                m = new Methods {
                    Awake = Find(t, "Awake", 0), OnEnable = Find(t, "OnEnable", 0), Start = Find(t, "Start", 0),
                    Update = Find(t, "Update", 0), LateUpdate = Find(t, "LateUpdate", 0), OnGUI = Find(t, "OnGUI", 0),
                    OnDisable = Find(t, "OnDisable", 0), OnDestroy = Find(t, "OnDestroy", 0),
                    OnApplicationPause = Find(t, "OnApplicationPause", 1),
                };
                sMethods[t] = m;
            }
            return m;
        }

        internal static MethodInfo FindMessage(Type t, string name, object value)
        {
            var key = Tuple.Create(t, name, value == null ? null : value.GetType());
            MethodInfo r;
            if (!sMessages.TryGetValue(key, out r)) {
                MethodInfo zero = null, one = null;
                foreach (var m in Chain(t, name)) {
                    var ps = m.GetParameters();
                    if (ps.Length == 0 && zero == null) zero = m;
                    if (ps.Length == 1 && one == null && (value == null || ps[0].ParameterType.IsInstanceOfType(value) || ps[0].ParameterType == typeof(object))) one = m;
                }
                sMessages[key] = r = value != null ? one ?? zero : zero ?? one;
            }
            return r;
        }
        internal static object ArgFor(Type t, object value)
        {
            return value == null && t.IsValueType ? Activator.CreateInstance(t) : value;
        }

        internal static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try {
                var r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                var e = r as IEnumerator;
                if (e != null) StartCoroutine(mb, e);
            } catch (Exception e) {
                Debug.LogException(e, mb);
            }
        }
        static readonly object[] sNoArgs = new object[0];
        static void Call(MonoBehaviour mb, MethodInfo m) { Run(mb, m, sNoArgs); }

        // ---- scene membership and activation
        internal static void Add(GameObject go)
        {
            go.mInScene = true;
            objects.Add(go);
        }
        internal static void AddTree(GameObject go)
        {
            Add(go);
            foreach (var c in go.mComponents) Register(c);
            foreach (var ch in go.transform.mChildren) AddTree(ch.gameObject);
        }
        internal static void Register(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            var go = mb.gameObject;
            if (!mb.mAwoken) {
                mb.mAwoken = true;
                Call(mb, Of(mb.GetType()).Awake);
            }
            if (mb && mb.enabled && !mb.mOn && go.activeInHierarchy) {
                mb.mOn = true;
                Call(mb, Of(mb.GetType()).OnEnable);
            }
        }
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.mComponents.ToArray()) {
                if (!go.activeInHierarchy || go.mDestroyed) return;
                var mb = c as MonoBehaviour;
                if (mb) Awaken(mb);
            }
            foreach (var ch in go.transform.mChildren.ToArray()) {
                if (ch.gameObject.mActiveSelf && go.activeInHierarchy) Activate(ch.gameObject);
            }
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.mComponents.ToArray()) {
                var mb = c as MonoBehaviour;
                if (!mb) continue;
                StopCoroutines(mb, null);
                Disable(mb);
            }
            foreach (var ch in go.transform.mChildren.ToArray()) {
                if (ch.gameObject.mActiveSelf) Deactivate(ch.gameObject);
            }
        }
        static void Disable(MonoBehaviour mb)
        {
            if (!mb.mOn) return;
            mb.mOn = false;
            Call(mb, Of(mb.GetType()).OnDisable);
        }
        internal static void EnabledChanged(MonoBehaviour mb)
        {
            var go = mb.gameObject;
            if (!go.mInScene || !go.activeInHierarchy) return;
            if (mb.enabled) Awaken(mb); else Disable(mb);
        }

        // ---- destroying
        internal static void ScheduleDestroy(Object obj, float t)
        {
            sDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            var c = obj as Component;
            if (go != null) {
                if (go.mInScene) {
                    if (go.activeInHierarchy) Deactivate(go);
                    CallOnDestroy(go);
                }
                go.transform.AttachTo(null);
                MarkDestroyed(go);
            } else if (c is Transform) {
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'. Destroy the GameObject instead.");
            } else if (c != null) {
                var mb = c as MonoBehaviour;
                if (mb != null && c.gameObject.mInScene) {
                    StopCoroutines(mb, null);
                    Disable(mb);
                    if (mb.mAwoken) Call(mb, Of(mb.GetType()).OnDestroy);
                }
                c.gameObject.mComponents.Remove(c);
                Forget(c);
            } else {
                obj.mDestroyed = true;
            }
        }
        static void CallOnDestroy(GameObject go)
        {
            foreach (var c in go.mComponents.ToArray()) {
                var mb = c as MonoBehaviour;
                if (mb && mb.mAwoken) Call(mb, Of(mb.GetType()).OnDestroy);
            }
            foreach (var ch in go.transform.mChildren.ToArray()) CallOnDestroy(ch.gameObject);
        }
        static void MarkDestroyed(GameObject go)
        {
            go.mDestroyed = true;
            objects.Remove(go);
            foreach (var c in go.mComponents) Forget(c);
            foreach (var ch in go.transform.mChildren) MarkDestroyed(ch.gameObject);
        }
        static void Forget(Component c)
        {
            c.mDestroyed = true;
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            behaviours.Remove(mb);
            StopCoroutines(mb, null);
            CancelInvokes(mb);
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            var co = new Coroutine { mOwner = mb, mRoutine = routine };
            if (routine == null) {
                Debug.LogError("StartCoroutine: routine is null");
                co.mDone = true;
                return co;
            }
            if (!mb.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!", mb);
                co.mDone = true;
                return co;
            }
            sCoroutines.Add(co);
            Step(co);
            return co;
        }
        static void Step(Coroutine co)
        {
            co.mLastFrame = Time.frameCount;
            bool more;
            try {
                more = co.mRoutine.MoveNext();
            } catch (Exception e) {
                Debug.LogException(e, co.mOwner);
                more = false;
            }
            if (co.mDone) return;
            if (!more) {
                co.mDone = true;
                sCoroutines.Remove(co);
                if (co.mWaiters != null) {
                    foreach (var w in co.mWaiters) {
                        if (!w.mDone) Step(w);
                    }
                }
                return;
            }
            var cur = co.mRoutine.Current;
            co.mWait = cur;
            var ws = cur as WaitForSeconds;
            if (ws != null) co.mResumeAt = Time.time + ws.mSeconds;
            var inner = cur as Coroutine;
            if (inner != null && !inner.mDone) (inner.mWaiters ?? (inner.mWaiters = new List<Coroutine>())).Add(co);
        }
        static bool Ready(Coroutine co)
        {
            var w = co.mWait;
            if (w is WaitForSeconds) return Time.time >= co.mResumeAt;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).mDone;
            // Any other yielded value, null included, resumes on the next frame's coroutine pass
            // after Update. Unity instead resumes a WaitForEndOfFrame at the end of the same frame
            // and a WaitForFixedUpdate after the physics step.
            return true;
        }
        internal static void StopCoroutines(MonoBehaviour mb, IEnumerator routine)
        {
            for (int i = sCoroutines.Count - 1; i >= 0; i--) {
                var co = sCoroutines[i];
                if (co.mOwner == (object)mb && (routine == null || co.mRoutine == routine)) {
                    co.mDone = true;
                    sCoroutines.RemoveAt(i);
                }
            }
        }

        // ---- Invoke timers
        internal static void AddInvoke(MonoBehaviour mb, string name, float time)
        {
            sInvokes.Add(new Timer { mb = mb, name = name, at = Time.time + time });
        }
        static void CancelInvokes(MonoBehaviour mb)
        {
            sInvokes.RemoveAll(t => t.mb == (object)mb);
        }

        internal static void NextFrame(Action a)
        {
            lock (sNextFrame) sNextFrame.Add(a);
        }

        // ---- the frame: (input edges done by Host) next-frame work, physics, Start, Update, coroutines and
        // timers, LateUpdate, OnGUI, end-of-frame destroys
        internal static void Frame()
        {
            List<Action> todo;
            lock (sNextFrame) { todo = sNextFrame; sNextFrame = new List<Action>(); }
            foreach (var a in todo) {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            Physics.Step();
            foreach (var mb in behaviours.ToArray()) {
                if (mb.mOn && !mb.mStarted && mb) {
                    mb.mStarted = true;
                    Call(mb, Of(mb.GetType()).Start);
                }
            }
            foreach (var mb in behaviours.ToArray()) {
                if (mb.mOn && mb.mStarted && mb) Call(mb, Of(mb.GetType()).Update);
            }
            int frame = Time.frameCount;
            foreach (var co in sCoroutines.ToArray()) {
                if (!co.mDone && co.mLastFrame != frame && Ready(co)) Step(co);
            }
            foreach (var t in sInvokes.ToArray()) {
                if (t.at > Time.time || !sInvokes.Contains(t)) continue;
                sInvokes.Remove(t);
                if (!t.mb) continue;
                var m = Find(t.mb.GetType(), t.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + t.mb.GetType().Name + "." + t.name + " couldn't be called.");
                else Call(t.mb, m);
            }
            foreach (var mb in behaviours.ToArray()) {
                if (mb.mOn && mb.mStarted && mb) Call(mb, Of(mb.GetType()).LateUpdate);
            }
            foreach (var mb in behaviours.ToArray()) {
                // Here OnGUI runs once per frame. Unity calls it once for each GUI event, which
                // means at least a layout pass and a repaint pass every frame.
                if (mb.mOn && mb) Call(mb, Of(mb.GetType()).OnGUI);
            }
            for (bool any = true; any;) {
                any = false;
                foreach (var d in sDestroys.ToArray()) {
                    if (d.Value > Time.time) continue;
                    sDestroys.Remove(d);
                    if (d.Key) { DestroyNow(d.Key); any = true; }
                }
            }
        }

        internal static void Pause(bool pause)
        {
            foreach (var mb in behaviours.ToArray()) {
                if (mb.mOn && mb) Run(mb, Of(mb.GetType()).OnApplicationPause, new object[] { pause });
            }
        }

        internal static void Reset()
        {
            foreach (var go in objects.ToArray()) {
                if (go && go.transform.mParent == null) DestroyNow(go);
            }
            objects.Clear();
            behaviours.Clear();
            sCoroutines.Clear();
            sInvokes.Clear();
            sDestroys.Clear();
            lock (sNextFrame) sNextFrame.Clear();
        }

        // ---- type lookup by short or full name across loaded assemblies
        static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
        static int sAssemblyCount;
        internal static Type FindType(string name)
        {
            lock (sTypes) {
                Type t;
                if (sTypes.TryGetValue(name, out t)) return t;
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                if (asms.Length == sAssemblyCount) return null;
                // assemblies referenced but not loaded yet (e.g. the game's, before any of its types was touched)
                foreach (var a in asms) {
                    var n = a.GetName().Name;
                    if (a.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "netstandard" || n == "mscorlib") continue;
                    foreach (var r in a.GetReferencedAssemblies()) {
                        try { Assembly.Load(r); } catch (Exception) { }
                    }
                }
                asms = AppDomain.CurrentDomain.GetAssemblies();
                sAssemblyCount = asms.Length;
                sTypes.Clear();
                foreach (var a in asms) {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (var x in types) {
                        if (!typeof(Component).IsAssignableFrom(x)) continue;
                        sTypes[x.FullName] = x;
                        if (!sTypes.ContainsKey(x.Name) || x.Namespace == null) sTypes[x.Name] = x;
                    }
                }
                sTypes.TryGetValue(name, out t);
                return t;
            }
        }
    }
}
