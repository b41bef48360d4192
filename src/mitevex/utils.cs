using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace mitevex
{
    /// <summary>
    /// The project's helpers: hierarchy, arguments, checks, files and data.
    /// </summary>
    public static class utils
    {
        public delegate bool itComponentDelegate<T>(T c, object arg);

        #region hierarchy
        /// The component on t; asserts that it is there.
        public static T initComponent<T>(Transform t) where T : Component
        {
            T c = t.GetComponent<T>();
            assert(c != null, "should has a " + typeof(T).Name + " component in go: " + t.name);
            return c;
        }

        /// Gets the component, adding it when missing.
        public static T tryComponent<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        /// The component on the active GameObject of that name, or null.
        public static T searchComponent<T>(string name) where T : Component
        {
            GameObject go = GameObject.Find(name);
            return go != null ? go.GetComponent<T>() : null;
        }

        public static Transform initChild(Transform t, string path)
        {
            return initChild(t, path, false);
        }

        /// The child at path; asserts that it is there unless canNull, which gives null instead.
        public static Transform initChild(Transform t, string path, bool canNull)
        {
            Transform f = t.Find(path);
            if (!canNull) assert(f != null, "should has a " + path + " gameobject in transform: " + t.name);
            return f;
        }

        public static T initChild<T>(Transform t, string path) where T : Component
        {
            return initChild<T>(t, path, false);
        }

        public static T initChild<T>(Transform t, string path, bool canNull) where T : Component
        {
            Transform f = initChild(t, path, canNull);
            if (f == null) return null;
            T c = f.GetComponent<T>();
            if (!canNull) assert(c != null, "should has a " + typeof(T).Name + " component in go: " + f.name);
            return c;
        }

        /// The child named name (or at the path name); deep looks at every level below, nearest first.
        public static Transform findChild(Transform t, string name, bool deep)
        {
            Transform f = t.Find(name);
            if (f != null || !deep) return f;
            Queue<Transform> q = new Queue<Transform>();
            q.Enqueue(t);
            while (q.Count > 0) {
                Transform p = q.Dequeue();
                for (int i = 0; i < p.childCount; ++i) {
                    Transform c = p.GetChild(i);
                    if (c.name == name) return c;
                    q.Enqueue(c);
                }
            }
            return null;
        }

        public static T findChild<T>(Transform t, string name) where T : Component
        {
            Transform f = findChild(t, name, true);
            return f != null ? f.GetComponent<T>() : null;
        }

        /// The direct child named name, created (with the parent's layer) when missing.
        public static Transform tryChild(Transform t, string name)
        {
            Transform f = t.Find(name);
            if (f != null) return f;
            GameObject go = addChild(t.gameObject);
            go.name = name;
            return go.transform;
        }

        public static T tryChild<T>(Transform t, string name) where T : Component
        {
            return tryComponent<T>(tryChild(t, name).gameObject);
        }

        /// A new empty GameObject under parent, at its origin, on its layer.
        public static GameObject addChild(GameObject parent)
        {
            return NGUITools.AddChild(parent);
        }

        public static void setLayerAll(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; ++i) setLayerAll(t.GetChild(i), layer);
        }

        /// Sets the sorting order of every renderer on t and below.
        public static void setSpriteRenderOrderAll(Transform t, int order)
        {
            foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true)) r.sortingOrder = order;
        }

        /// Calls cb for each T on root and below, depth first, root first; inactive objects (and
        /// what is below them) are skipped unless includeInactive. Returns false once cb has
        /// returned false, which ends the whole walk.
        public static bool iterateComponents<T>(Transform root, bool includeInactive, itComponentDelegate<T> cb, object arg = null) where T : Component
        {
            if (!includeInactive && !root.gameObject.activeSelf) return true;
            foreach (T c in root.GetComponents<T>()) {
                if (!cb(c, arg)) return false;
            }
            for (int i = 0; i < root.childCount; ++i) {
                if (!iterateComponents<T>(root.GetChild(i), includeInactive, cb, arg)) return false;
            }
            return true;
        }
        #endregion

        #region arguments
        public static object[] appendArgs(object arg1, object[] args)
        {
            return join(args, arg1);
        }

        public static object[] appendArgs(object arg1, object arg2, object[] args)
        {
            return join(args, arg1, arg2);
        }

        public static object[] appendArgs(object arg1, object arg2, object arg3, object[] args)
        {
            return join(args, arg1, arg2, arg3);
        }

        static object[] join(object[] args, params object[] head)
        {
            if (args == null) return head;
            object[] ret = new object[head.Length + args.Length];
            head.CopyTo(ret, 0);
            args.CopyTo(ret, head.Length);
            return ret;
        }
        #endregion

        #region checks and time
        /// Logs msg as an error and throws when cond is false: the caller does not go on.
        public static void assert(bool cond, string msg)
        {
            if (cond) return;
            Debug.LogError("ASSERT: " + msg);
            throw new Exception("assert failed: " + msg);
        }

        /// Seconds since start, unscaled.
        public static float tick
        {
            get { return Time.realtimeSinceStartup; }
        }

        /// 0 .. max-1
        public static int rand(int max)
        {
            return System.Random.Shared.Next(max);
        }

        /// min .. max, both included.
        public static int rand(int min, int max)
        {
            return System.Random.Shared.Next(min, max + 1);
        }
        #endregion

        #region files
        public static string dataPath
        {
            get { return Application.dataPath; }
        }

        /// Where downloaded and saved files live.
        public static string savePath
        {
            get { return Application.persistentDataPath; }
        }

        /// Folder of streamed pictures, relative to Resources.
        public static string streamPath
        {
            get { return "stream"; }
        }

        public static byte[] loadFile(string path)
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// Writes bytes, creating folders as needed; false on failure.
        public static bool saveFile(string path, byte[] bytes)
        {
            try {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(path, bytes);
                return true;
            } catch (Exception e) {
                Debug.LogWarning("saveFile(" + path + ") failed: " + e.Message);
                return false;
            }
        }

        /// A relative file is taken from dataPath; null when missing.
        public static string loadTextFile(string file)
        {
            return bytes2str(loadFile(Path.Combine(dataPath, file)));
        }

        /// -1 when missing.
        public static long filesize(string path)
        {
            FileInfo fi = new FileInfo(path);
            return fi.Exists ? fi.Length : -1;
        }

        static uint[] sCrcTable;

        /// CRC-32 (polynomial 0xEDB88320).
        public static uint crc(byte[] bytes)
        {
            if (sCrcTable == null) {
                uint[] tb = new uint[256];
                for (uint i = 0; i < 256; ++i) {
                    uint c = i;
                    for (int k = 0; k < 8; ++k) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    tb[i] = c;
                }
                sCrcTable = tb;
            }
            uint r = 0xFFFFFFFF;
            foreach (byte b in bytes) r = sCrcTable[(r ^ b) & 0xFF] ^ (r >> 8);
            return r ^ 0xFFFFFFFF;
        }

        /// Runs cmds with /bin/bash (a script path and its arguments) and returns what it printed.
        public static string sysCmd(string cmds)
        {
            ProcessStartInfo psi = new ProcessStartInfo("/bin/bash", cmds);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi)) {
                string ret = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return ret;
            }
        }
        #endregion

        #region data
        public static byte[] str2bytes(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        public static string bytes2str(byte[] bytes)
        {
            return bytes != null ? Encoding.UTF8.GetString(bytes) : null;
        }

        /// LZMA under the key given to SevenZip.Compression.LZMA.Helper.initKey.
        public static byte[] compress(byte[] bytes)
        {
            return SevenZip.Compression.LZMA.Helper.compress(bytes);
        }

        /// Null on bad data or another key.
        public static byte[] decompress(byte[] bytes)
        {
            return SevenZip.Compression.LZMA.Helper.decompress(bytes);
        }

        public static bool compressFile(string src, string dst)
        {
            byte[] bytes = loadFile(src);
            return bytes != null && saveFile(dst, compress(bytes));
        }

        public static bool decompressFile(string src, string dst)
        {
            byte[] bytes = decompress(loadFile(src));
            return bytes != null && saveFile(dst, bytes);
        }

        /// System.Type is not serializable here: it is stored by its assembly-qualified name.
        class TypeSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                info.SetType(typeof(TypeRef));
                info.AddValue("name", ((Type)obj).AssemblyQualifiedName);
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                return obj;
            }
        }

        [Serializable]
        class TypeRef : IObjectReference, ISerializable
        {
            string mName;

            TypeRef(SerializationInfo info, StreamingContext context)
            {
                mName = info.GetString("name");
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("name", mName);
            }

            public object GetRealObject(StreamingContext context)
            {
                return Type.GetType(mName, true);
            }
        }

        static BinaryFormatter formatter()
        {
            SurrogateSelector ss = new SurrogateSelector();
            StreamingContext sc = new StreamingContext(StreamingContextStates.All);
            TypeSurrogate ts = new TypeSurrogate();
            ss.AddSurrogate(typeof(Type), sc, ts);      // element type of the Type[] inside List<Type>
            ss.AddSurrogate(typeof(Type).GetType(), sc, ts);
            BinaryFormatter bf = new BinaryFormatter();
            bf.SurrogateSelector = ss;
            bf.Context = sc;
            return bf;
        }

        /// Null on failure.
        public static byte[] serialize(object obj)
        {
            try {
                using (MemoryStream ms = new MemoryStream()) {
                    formatter().Serialize(ms, obj);
                    return ms.ToArray();
                }
            } catch (Exception e) {
                Debug.LogWarning("serialize failed: " + e.Message);
                return null;
            }
        }

        /// Throws on bad bytes (callers catch).
        public static object unserialize(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes)) {
                return formatter().Deserialize(ms);
            }
        }

        /// The entries sorted by value.
        public static List<KeyValuePair<K, V>> sortDictionary<K, V>(Dictionary<K, V> dict, Comparison<V> cmp)
        {
            List<KeyValuePair<K, V>> ret = new List<KeyValuePair<K, V>>(dict);
            ret.Sort((a, b) => cmp(a.Value, b.Value));
            return ret;
        }

        static Crypt sCrypt;

        public static void cryptInit(string key, string iv)
        {
            sCrypt = new Crypt(key, iv);
        }

        public static string encrypt(string s)
        {
            return sCrypt.encrypt(s);
        }

        /// Null when s is not something encrypt gave.
        public static string decrypt(string s)
        {
            try {
                return sCrypt.decrypt(s);
            } catch (Exception) {
                return null;
            }
        }
        #endregion
    }
}
