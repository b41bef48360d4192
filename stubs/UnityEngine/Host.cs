// Stand-in for UnityEngine (the Unity engine): the player's frame loop (Host, called only by the example and the
// tests), Time, Screen, Application, Debug (console and log callbacks), Input fed by the host, PlayerPrefs in a file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Host
    {
        public static float frameTime = 1f / 30f;
        public static bool realTime;
        static readonly Stopwatch sClock = Stopwatch.StartNew();
        static double sNextFrameAt;
        internal static int sMainThread;
        internal static readonly HashSet<WWW> sInFlight = new HashSet<WWW>();

        // destroys every scene object at once and resets time, input, screen, platform and log callbacks
        public static void Reset()
        {
            sMainThread = Environment.CurrentManagedThreadId;
            Scene.Reset();
            lock (sInFlight) sInFlight.Clear();
            Time.Reset();
            Input.Reset();
            Screen.SetResolution(1280, 720, false);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.targetFrameRate = -1;
            Application.ResetLog();
            Debug.FlushThreaded(false);
            Resources.Reset();
            PlayerPrefs.Reset();
            AndroidJavaObject.Reset();
        }

        public static void Frame()
        {
            sMainThread = Environment.CurrentManagedThreadId;
            Task[] pending;
            lock (sInFlight) {
                sInFlight.RemoveWhere(w => w.isDone);
                pending = sInFlight.Select(w => w.mTask).Where(t => t != null).ToArray();
            }
            if (pending.Length > 0) {
                try { Task.WaitAll(pending, TimeSpan.FromSeconds(frameTime)); } catch (Exception) { }
            }
            if (realTime) {
                double now = sClock.Elapsed.TotalSeconds;
                if (sNextFrameAt > now) Thread.Sleep(TimeSpan.FromSeconds(sNextFrameAt - now));
                sNextFrameAt = Math.Max(sNextFrameAt, now) + frameTime;
            }
            Time.Advance(frameTime);
            Debug.FlushThreaded(true);
            Input.BeginFrame();
            Scene.Frame();
        }

        // frames until that much unscaled simulated time has passed
        public static void Run(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds - frameTime * 0.01f;
            while (Time.realtimeSinceStartup < end) Frame();
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            float end = Time.realtimeSinceStartup + maxSeconds;
            while (!done()) {
                if (Time.realtimeSinceStartup >= end) return false;
                Frame();
            }
            return true;
        }

        // sends OnApplicationPause(pause) to every active behaviour
        public static void Pause(bool pause) { Scene.Pause(pause); }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        static float sTimeScale = 1f;
        public static float timeScale { get { return sTimeScale; } set { sTimeScale = Math.Max(0f, value); } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset()
        {
            deltaTime = time = realtimeSinceStartup = 0;
            frameCount = 0;
            sTimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
        internal static void Advance(float dt)
        {
            frameCount++;
            // Advanced by the simulated frame time, not read from a clock, unlike Unity, where
            // realtimeSinceStartup is the real time since startup. Host.realTime only paces the
            // frames with sleeps and does not change this value.
            realtimeSinceStartup += dt;
            // deltaTime here is exactly frameTime times timeScale on every frame. Unity measures
            // how long the frame took and caps it by Time.maximumDeltaTime.
            deltaTime = dt * sTimeScale;
            time += deltaTime;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The fullscreen argument is ignored here. In Unity the call also switches the window into
        /// or out of fullscreen.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class Application
    {
        /// <summary>
        /// dataPath, persistentDataPath and platform have setters in this stub so that the host can
        /// choose them. In Unity these three properties are read-only.
        /// </summary>
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// This stub only logs the URL and opens nothing. Unity hands the URL to the system's
        /// browser or URL handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static LogCallback sLogCallback;
        // one handler, replaced by the next call (null removes it), as in Unity 4
        public static void RegisterLogCallback(LogCallback handler) { sLogCallback = handler; }
        public static event LogCallback logMessageReceived;

        internal static void ResetLog() { sLogCallback = null; logMessageReceived = null; }
        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            var a = sLogCallback;
            var b = logMessageReceived;
            if (a != null) a(message, stackTrace, type);
            if (b != null) b(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        static readonly object sLock = new object();
        static readonly ConcurrentQueue<Tuple<string, string, LogType>> sThreaded = new ConcurrentQueue<Tuple<string, string, LogType>>();
        [ThreadStatic] static int tDepth;

        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        /// <summary>
        /// The context object is ignored here and in the LogError overload below. Unity uses it to
        /// select that object in the Editor when the message is clicked.
        /// </summary>
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
        public static void LogError(object message) { Write(LogType.Error, message, new StackTrace(1, true).ToString()); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, new StackTrace(1, true).ToString()); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static void Write(LogType type, object message, string stack)
        {
            string msg = message == null ? "Null" : message.ToString();
            stack = stack ?? "";
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            lock (sLock) {
                Console.WriteLine(prefix + msg);
                if (type == LogType.Exception) Console.WriteLine(stack);
            }
            if (Host.sMainThread != 0 && Environment.CurrentManagedThreadId != Host.sMainThread) {
                sThreaded.Enqueue(Tuple.Create(msg, stack, type));
                return;
            }
            Raise(msg, stack, type);
        }
        static void Raise(string msg, string stack, LogType type)
        {
            if (tDepth > 4) return;
            tDepth++;
            try {
                Application.RaiseLog(msg, stack, type);
            } catch (Exception e) {
                lock (sLock) Console.WriteLine("[Exception] in log callback: " + e);
            } finally {
                tDepth--;
            }
        }
        // log calls made on other threads reach the callbacks on the main thread, at the next frame
        internal static void FlushThreaded(bool raise)
        {
            Tuple<string, string, LogType> t;
            while (sThreaded.TryDequeue(out t)) if (raise) Raise(t.Item1, t.Item2, t.Item3);
        }
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    // Input as the host feeds it: PressKey, SetMouseButton, mousePosition, SetTouches, SetAxis, acceleration.
    public static class Input
    {
        static readonly HashSet<KeyCode> sWant = new HashSet<KeyCode>(), sHeld = new HashSet<KeyCode>(),
            sDown = new HashSet<KeyCode>(), sUp = new HashSet<KeyCode>(), sRelease = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();
        static Touch[] sTouches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }

        public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return sUp.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// An axis never given to SetAxis reads 0 in this stub. Unity throws ArgumentException for
        /// an axis name that is not set up in the Input Manager. Values also come back exactly as
        /// set, with no smoothing.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return sAxes.TryGetValue(axisName, out v) ? v : 0f; }
        public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
        public static int touchCount { get { return sTouches.Length; } }
        public static Touch GetTouch(int index) { return sTouches[index]; }

        // host side: down during the coming frame, up in the one after
        public static void PressKey(KeyCode key) { sWant.Add(key); sRelease.Add(key); }
        // host side: the mouse button held from the coming frame until set false
        public static void SetMouseButton(int button, bool down)
        {
            var key = KeyCode.Mouse0 + button;
            if (down) sWant.Add(key); else sWant.Remove(key);
            sRelease.Remove(key);
        }
        public static void SetAxis(string axisName, float value) { sAxes[axisName] = value; }
        // host side: the touches on the screen from now until set again (none: no finger down)
        public static void SetTouches(params Touch[] touches) { sTouches = touches ?? new Touch[0]; }

        internal static void BeginFrame()
        {
            sDown.Clear();
            sUp.Clear();
            foreach (var k in sWant) if (!sHeld.Contains(k)) sDown.Add(k);
            foreach (var k in sHeld) if (!sWant.Contains(k)) sUp.Add(k);
            sHeld.Clear();
            sHeld.UnionWith(sWant);
            foreach (var k in sRelease) sWant.Remove(k);
            sRelease.Clear();
        }
        internal static void Reset()
        {
            sWant.Clear(); sHeld.Clear(); sDown.Clear(); sUp.Clear(); sRelease.Clear(); sAxes.Clear();
            sTouches = new Touch[0];
            mousePosition = Vector3.zero;
            acceleration = Vector3.zero;
        }
    }

    // kept in persistentDataPath/PlayerPrefs.txt: one "key<TAB>value" line per entry, escaped
    public static class PlayerPrefs
    {
        static Dictionary<string, string> sPrefs;
        static string sLoadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, string> Prefs {
            get {
                if (sPrefs == null || sLoadedFrom != FilePath) {
                    sLoadedFrom = FilePath;
                    sPrefs = new Dictionary<string, string>();
                    if (File.Exists(sLoadedFrom)) {
                        foreach (var line in File.ReadAllLines(sLoadedFrom)) {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) sPrefs[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                        }
                    }
                }
                return sPrefs;
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) {
                    c = s[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static string GetString(string key) { string v; return Prefs.TryGetValue(key, out v) ? v : ""; }
        public static void SetString(string key, string value)
        {
            Prefs[key] = value ?? "";
            // Every SetString here rewrites the whole file at once. Unity keeps changes in memory
            // and writes them when the application quits or on an explicit Save.
            Save();
        }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Prefs.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
        }
        internal static void Reset() { sPrefs = null; }
    }
}
