// Stand-in for UnityEngine (the Unity engine): assets — Resources.Load from dataPath/Resources, TextAsset, Texture,
// Texture2D (blank, size from the PNG header), AudioClip (blank), AssetBundle (a zip of asset files), and the text
// prefab format (one line per GameObject: "path: Component field=value ..., Component ...").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] mBytes;
        public TextAsset(string text) { mBytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { mBytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(mBytes).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return mBytes; } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        Color[] mPixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public void SetPixels(Color[] colors) { mPixels = colors; }
        /// <summary>
        /// Apply does nothing here, whereas in Unity it uploads the pixels set by SetPixels to the
        /// GPU.
        /// </summary>
        public void Apply() { }
        // blank texture with the size read from a PNG header (8x8 when the bytes are no PNG)
        internal static Texture2D FromBytes(byte[] b)
        {
            bool png = b != null && b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
            return png ? new Texture2D(BigEndian(b, 16), BigEndian(b, 20)) : new Texture2D(8, 8);
        }
        static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip here reports one second, and the field can be overwritten, whereas Unity
        /// derives a read-only length from the clip's samples and frequency.
        /// </summary>
        public float length = 1f;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        // reads dataPath/Resources/<path>.<ext>; the same path and type give the same asset object until the file is
        // edited (as the editor imports it again)
        public static Object Load(string path, Type type)
        {
            // Only the single Resources folder directly under dataPath is searched, whereas Unity
            // merges every folder named Resources in the project's assets.
            var full = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            foreach (var f in Directory.GetFiles(dir, name + ".*").OrderBy(x => x, StringComparer.Ordinal)) {
                if (Path.GetFileNameWithoutExtension(f) != name) continue;
                var key = f + "|" + Assets.Effective(f, type).FullName + "|" + File.GetLastWriteTimeUtc(f).Ticks;
                Object o;
                if (sCache.TryGetValue(key, out o) && o) return o;
                o = Assets.Make(Path.GetFileName(f), () => File.ReadAllBytes(f), type, null);
                if (o != null) return sCache[key] = o;
            }
            return null;
        }
        /// <summary>
        /// Nothing is unloaded and the returned operation is already done, whereas Unity frees
        /// assets that are no longer referenced and completes the operation asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { mDone = true }; }
        internal static void Reset() { sCache.Clear(); }
    }

    static class Assets
    {
        internal static Type Effective(string file, Type type)
        {
            return type == null || type == typeof(Object) ? KindOf(Path.GetExtension(file)) : type;
        }
        static Type KindOf(string ext)
        {
            switch (ext.ToLowerInvariant()) {
                case ".prefab": return typeof(GameObject);
                case ".png": case ".jpg": return typeof(Texture2D);
                case ".ogg": case ".wav": case ".mp3": return typeof(AudioClip);
                default: return typeof(TextAsset);
            }
        }
        // an asset of the requested type from a file, or null when the file is of another kind
        internal static Object Make(string fileName, Func<byte[]> read, Type type, Func<string, Type, Object> resolve)
        {
            var kind = KindOf(Path.GetExtension(fileName));
            if (type == null || type == typeof(Object)) type = kind;
            // When a TextAsset is asked for, any file loads as one holding its raw bytes,
            // including a .png or .ogg, and an unknown extension also counts as text. Unity
            // returns null for a file imported as another kind and gives TextAssets only for
            // text-like extensions such as .txt and .bytes.
            if (!type.IsAssignableFrom(kind) && type != typeof(TextAsset) && !(type.IsSubclassOf(typeof(Component)) && kind == typeof(GameObject))) return null;
            var name = Path.GetFileNameWithoutExtension(fileName);
            var bytes = read();
            Object o;
            if (type == typeof(TextAsset)) o = new TextAsset(bytes);
            else if (kind == typeof(Texture2D)) o = Texture2D.FromBytes(bytes);
            else if (kind == typeof(AudioClip)) o = new AudioClip();
            else {
                var go = Prefab.Parse(name, Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'), resolve);
                if (type.IsSubclassOf(typeof(Component))) return go.GetComponent(type);
                o = go;
            }
            o.name = name;
            return o;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle mBundle;
        public AssetBundle assetBundle { get { return mDone ? mBundle : null; } }
    }

    // a zip of asset files; an entry is found by its name without the last extension, with or without its folders
    public class AssetBundle : Object
    {
        List<KeyValuePair<string, byte[]>> mEntries = new List<KeyValuePair<string, byte[]>>();
        readonly Dictionary<string, Object> mLoaded = new Dictionary<string, Object>();

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            var req = new AssetBundleCreateRequest { mBundle = CreateFromMemoryImmediate(binary) };
            Scene.NextFrame(() => req.mDone = true);
            return req;
        }
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            try {
                var ab = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read)) {
                    foreach (var e in zip.Entries) {
                        if (e.FullName.EndsWith("/")) continue;
                        var ms = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(ms);
                        ab.mEntries.Add(new KeyValuePair<string, byte[]>(e.FullName, ms.ToArray()));
                    }
                }
                return ab;
            } catch (Exception e) {
                Debug.LogWarning("AssetBundle: can't read the bundle data (" + e.Message + ")");
                return null;
            }
        }

        static string Stem(string entry) { var i = entry.LastIndexOf('.'); return i > entry.LastIndexOf('/') ? entry.Substring(0, i) : entry; }

        /// <summary>
        /// The first zip entry serves as the main asset, whereas in Unity it is the asset chosen
        /// when the bundle was built.
        /// </summary>
        public Object mainAsset { get { return mEntries.Count > 0 ? LoadEntry(mEntries[0], null) : null; } }

        public Object Load(string name, Type type)
        {
            foreach (var e in mEntries) {
                var stem = Stem(e.Key);
                if (stem != name && stem.Substring(stem.LastIndexOf('/') + 1) != name) continue;
                var o = LoadEntry(e, type);
                if (o != null) return o;
            }
            return null;
        }
        public Object[] LoadAll()
        {
            return mEntries.Select(e => LoadEntry(e, null)).Where(o => o != null).ToArray();
        }
        Object LoadEntry(KeyValuePair<string, byte[]> entry, Type type)
        {
            var key = entry.Key + "|" + Assets.Effective(entry.Key, type).FullName;
            Object o;
            if (mLoaded.TryGetValue(key, out o) && o) return o;
            o = Assets.Make(Path.GetFileName(entry.Key), () => entry.Value, type, (n, t) => Load(n, t));
            if (o != null) mLoaded[key] = o;
            return o;
        }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) {
                foreach (var o in mLoaded.Values) {
                    if (o is GameObject) Scene.DestroyNow(o); else o.mDestroyed = true;
                }
            }
            mEntries = new List<KeyValuePair<string, byte[]>>();
            mLoaded.Clear();
        }
    }

    // The text prefab format:
    //   <path under the root, empty for the root>: Type [field=value ...][, Type ...] [.active=false] [.layer=N]
    // Types by short or namespace-qualified name; a Transform is always there. Values: numbers, bool, strings
    // ("quoted" when they hold spaces), enums (A|B for flags), Vector2/3/4 and Color as comma lists, arrays and lists
    // as ';' lists, AnimationClip as name:length; @path = the GameObject at that path in this prefab (or its component
    // of the field's type; @ alone = the root); $path = an asset by Resources.Load (or from the same bundle).
    static class Prefab
    {
        internal static GameObject Parse(string name, string text, Func<string, Type, Object> resolve)
        {
            var objs = new Dictionary<string, GameObject>();
            var root = Get(objs, "", name);
            var refs = new List<Action>();
            foreach (var raw in text.Split('\n')) {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//")) continue;
                int colon = line.IndexOf(':');
                if (colon < 0) { Debug.LogWarning("prefab " + name + ": bad line: " + line); continue; }
                var go = Get(objs, line.Substring(0, colon).Trim().Trim('/'), name);
                Component cur = null;
                foreach (var tok in Tokens(line.Substring(colon + 1))) {
                    int eq = tok.IndexOf('=');
                    if (tok.StartsWith(".")) {
                        var v = tok.Substring(eq + 1);
                        if (tok.StartsWith(".active=")) go.mActiveSelf = bool.Parse(v);
                        else if (tok.StartsWith(".layer=")) go.mLayer = int.Parse(v, CultureInfo.InvariantCulture);
                        else Debug.LogWarning("prefab " + name + ": unknown setting " + tok);
                    } else if (eq > 0) {
                        if (cur == null) { Debug.LogWarning("prefab " + name + ": no component for " + tok); continue; }
                        Assign(cur, tok.Substring(0, eq), Unquote(tok.Substring(eq + 1)), objs, resolve, refs, name);
                    } else {
                        foreach (var tn in tok.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
                            var t = Scene.FindType(tn);
                            if (t == null) { Debug.LogWarning("prefab " + name + ": unknown component type " + tn); cur = null; continue; }
                            cur = go.GetComponent(t);
                            if (cur == null || cur.GetType() != t) cur = t.IsAbstract ? null : go.AddComponent(t);
                        }
                    }
                }
            }
            foreach (var r in refs) r();
            return root;
        }

        static GameObject Get(Dictionary<string, GameObject> objs, string path, string rootName)
        {
            GameObject go;
            if (objs.TryGetValue(path, out go)) return go;
            int slash = path.LastIndexOf('/');
            go = new GameObject(path.Length == 0 ? rootName : path.Substring(slash + 1), false);
            if (path.Length > 0) go.transform.AttachTo(Get(objs, slash < 0 ? "" : path.Substring(0, slash), rootName).transform);
            return objs[path] = go;
        }

        static IEnumerable<string> Tokens(string s)
        {
            var sb = new StringBuilder();
            bool quoted = false;
            foreach (char c in s + " ") {
                if (c == '"') quoted = !quoted;
                if (!quoted && char.IsWhiteSpace(c)) {
                    if (sb.Length > 0) {
                        var tok = sb.ToString();
                        if (tok.EndsWith(",") && (tok.Contains('=') || tok.EndsWith("\","))) tok = tok.Substring(0, tok.Length - 1);
                        yield return tok;
                    }
                    sb.Clear();
                } else {
                    sb.Append(c);
                }
            }
        }
        static string Unquote(string v) { return v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : v; }

        static void Assign(Component c, string member, string value, Dictionary<string, GameObject> objs, Func<string, Type, Object> resolve, List<Action> refs, string prefab)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo f = null;
            PropertyInfo p = null;
            for (var t = c.GetType(); t != null && f == null && p == null; t = t.BaseType) {
                f = t.GetField(member, all | BindingFlags.DeclaredOnly);
                if (f == null) p = t.GetProperty(member, all | BindingFlags.DeclaredOnly);
                if (p != null && !p.CanWrite) p = null;
            }
            if (f == null && p == null) { Debug.LogWarning("prefab " + prefab + ": " + c.GetType().Name + " has no member " + member); return; }
            var type = f != null ? f.FieldType : p.PropertyType;
            Action<object> set = v => { if (f != null) f.SetValue(c, v); else p.SetValue(c, v); };
            try {
                if (value.StartsWith("@")) {
                    refs.Add(() => {
                        GameObject go;
                        var path = value.Substring(1).Trim('/');
                        if (!objs.TryGetValue(path, out go)) { Debug.LogWarning("prefab " + prefab + ": no object " + path); return; }
                        set(type == typeof(GameObject) ? (object)go : go.GetComponent(type));
                    });
                } else {
                    set(Convert(value, type, resolve));
                }
            } catch (Exception e) {
                Debug.LogWarning("prefab " + prefab + ": can't set " + c.GetType().Name + "." + member + "=" + value + " (" + e.Message + ")");
            }
        }

        internal static object Convert(string v, Type t, Func<string, Type, Object> resolve)
        {
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string)) return v;
            if (v.StartsWith("$") && typeof(Object).IsAssignableFrom(t)) {
                var at = typeof(Component).IsAssignableFrom(t) ? typeof(GameObject) : t;
                var o = (resolve != null ? resolve(v.Substring(1), at) : null) ?? Resources.Load(v.Substring(1), at);
                return o is GameObject && t != typeof(GameObject) && t != typeof(Object) ? ((GameObject)o).GetComponent(t) : o;
            }
            if (t.IsEnum) return Enum.Parse(t, v.Replace('|', ','), true);
            if (t == typeof(bool)) return bool.Parse(v);
            if (t.IsPrimitive) return System.Convert.ChangeType(v, t, inv);
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v.Length == 0 ? new string[0] : v.Split(';');
                var a = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], et, resolve), i);
                if (t.IsArray) return a;
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in a) l.Add(x);
                return l;
            }
            if (t == typeof(AnimationClip)) {
                var parts = v.Split(':');
                return new AnimationClip { name = parts[0], length = parts.Length > 1 ? float.Parse(parts[1], inv) : 1f };
            }
            var n = v.Split(',').Select(x => float.Parse(x, inv)).ToArray();
            float g(int i) { return i < n.Length ? n[i] : 0f; }
            if (t == typeof(Vector2)) return new Vector2(g(0), g(1));
            if (t == typeof(Vector3)) return new Vector3(g(0), g(1), g(2));
            if (t == typeof(Vector4)) return new Vector4(g(0), g(1), g(2), g(3));
            if (t == typeof(Color)) return new Color(g(0), g(1), g(2), n.Length > 3 ? n[3] : 1f);
            if (t == typeof(Rect)) return new Rect(g(0), g(1), g(2), g(3));
            if (t == typeof(Quaternion)) return Quaternion.Euler(g(0), g(1), g(2));
            throw new NotSupportedException("no conversion to " + t.Name);
        }
    }
}
