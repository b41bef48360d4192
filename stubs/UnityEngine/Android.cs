// Stand-in for UnityEngine (the Unity engine): AndroidJavaClass/AndroidJavaObject — the device. Only when
// Application.platform is Android: UnityPlayer.currentActivity answers a call(fn, goName, method, args...) on the next
// frame by GameObject.Find(goName).SendMessage(method, "seq##fn:arg1,arg2"), echoing the call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static int sSeq;
        internal readonly string mClass;

        /// <summary>
        /// The arguments are ignored and no Java object is created, whereas Unity passes them to
        /// the Java class's constructor over JNI.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { mClass = className; }
        internal static void Reset() { sSeq = 0; }

        static bool OnDevice(string what)
        {
            if (Application.platform == RuntimePlatform.Android) return true;
            Debug.LogError("AndroidJavaObject: " + what + " needs an Android device");
            return false;
        }

        public T GetStatic<T>(string fieldName)
        {
            if (!OnDevice(fieldName)) return default(T);
            if (mClass == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject)) {
                return (T)(object)new AndroidJavaObject("activity");
            }
            return default(T);
        }

        public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }
        public T Call<T>(string methodName, params object[] args)
        {
            if (!OnDevice(methodName)) return default(T);
            if (mClass != "activity") return default(T);
            var flat = new List<string>();
            foreach (var a in args ?? new object[0]) {
                var arr = a as Array;
                if (arr != null) flat.AddRange(arr.Cast<object>().Select(x => x == null ? "" : x.ToString()));
                else if (a != null) flat.Add(a.ToString());
            }
            int seq = ++sSeq;
            if (flat.Count >= 2) {
                string go = flat[0], method = flat[1], answer = seq + "##" + methodName + ":" + string.Join(",", flat.Skip(2));
                Scene.NextFrame(() => {
                    var target = GameObject.Find(go);
                    if (target != null) target.SendMessage(method, answer);
                    else Debug.LogWarning("AndroidJavaObject: no GameObject " + go + " to answer " + methodName);
                });
            }
            return typeof(T) == typeof(int) ? (T)(object)seq : default(T);
        }

        /// <summary>
        /// Does nothing here, whereas in Unity it releases the reference to the Java object.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
