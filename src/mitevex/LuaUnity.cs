/*
 * Wraps a single Lua state and Unity asset loading behind static helpers. init must run first,
 * since every Lua helper goes through sLua. loadAsset is the one loading path: it tries objects
 * held by an abContainer on the debug-files object when simMobile is set, then a local asset
 * bundle when useAssetBundle is set, then Resources.Load. instancePrefab and the atlas, texture
 * and audio loaders are built on loadAsset. The remaining helpers clone and destroy GameObjects
 * and copy Lua table values into arrays.
 */
namespace mitevex {
    using UnityEngine;
    using System;
    using LuaInterface;

    public static class LuaUnity {
        static LuaState sLua = null;
        public static Vector3 HidePos = new Vector3(0, 10000, 0);

        /// <summary>
        /// Returns null until init has run.
        /// </summary>
        public static LuaState l {
            get {
                return LuaUnity.sLua;
            }
        }
        public static bool useAssetBundle = false; // use AssetBundle, load asset from mobile only.
        public static bool simMobile = false; // simulate mobile, load assets from files that puted in the `debugFiles' GameObject.

        /// <summary>
        /// Each call builds a fresh LuaState, dropping the previous one. The two flags are
        /// overwritten on every call, but LuaStatic.LoadLua is only replaced when cb is given.
        /// </summary>
        public static void init(LoadLuaFile cb=null, string resDir = null, bool useAB = false, bool simMobileDownload = false) {
            sLua = new LuaState();
            if (cb != null) {
                LuaStatic.LoadLua = cb;
            }
            useAssetBundle = useAB;
            simMobile = simMobileDownload;
        }

        public static LuaTable table(string name) {
            return (LuaTable)sLua[name];
        }

        /// <summary>
        /// If the global is missing, null is unboxed to bool, which throws instead of returning
        /// false.
        /// </summary>
        public static bool boolean(string name) {
            return (bool)(sLua[name]);
        }

        /// 从lua文件加载并执行
        public static object[] loadLua(string luaFilePath) {
            return sLua.DoFile(luaFilePath);
        }

        /// 从lua文件加载
        public static LuaFunction loadFile(string luaFilePath) {
            return sLua.LoadFile(luaFilePath);
        }

        public static bool loadLuaFromBundle(string path) {
            return false;
        }

        /// 执行lua语句
        public static void doString(string luaCode) {
            // A non-zero result means the error message sits on top of the Lua stack. It is logged
            // and then popped so the stack stays balanced for later calls.
            if (LuaDLL.lua_dostring(sLua.L, luaCode) != 0) {
                Debug.LogError(LuaDLL.lua_tostring(sLua.L, -1));
                LuaDLL.lua_pop(sLua.L, 1);
            }
        }

        /// 加载字节码执行
        public static void loadBuffer(byte[] bytes, string chunkName="") {
            // Because of the short-circuit, the chunk runs with no arguments and no results only
            // if it compiled. Either failure leaves exactly one message on the stack, which is
            // logged and popped.
            if (LuaDLL.luaL_loadbuffer(sLua.L, bytes, bytes.Length, chunkName) != 0 || LuaDLL.lua_pcall(sLua.L, 0, 0, 0) != 0) {
                Debug.LogError(LuaDLL.lua_tostring(sLua.L, -1));
                LuaDLL.lua_pop(sLua.L, 1);
            }
        }

        /// <summary>
        /// A missing function only gives a warning and null, but exceptions thrown by Call reach
        /// the caller. callLuaIfExist instead catches and logs them.
        /// </summary>
        public static object[] callLua(string luaFuncName, params object[] args) {
            LuaFunction func = sLua.GetFunction(luaFuncName);
            if (func != null) {
                return func.Call(args);
            }
            Debug.LogWarning("lua function `" + luaFuncName + "` not exists.");
            return null;
        }

        /// 如果lua函数存在，执行并将返回值；如果不存在，什么也不做并返回null值。
        public static object[] callLuaIfExist(string luaFuncName, params object[] args) {
            utils.assert(sLua != null, "sLua is null!");
            LuaFunction func = sLua.GetFunction(luaFuncName);
            if (func != null) {
                try {
                    return func.Call(args);
                } catch (Exception e) {
                    Debug.LogError(luaFuncName+"(): "+e);
                }
            }
            return null;
        }

        /// 实例化
        public static GameObject instancePrefab(string prefabPath, GameObject parent, Vector3 pos) {
            GameObject go = instancePrefab(prefabPath, parent);
            go.transform.localPosition = pos;
            return go;
        }

        /// 实例化
        public static GameObject instancePrefab(string prefabPath, GameObject parent, float x, float y, float z) {
            GameObject go = instancePrefab(prefabPath, parent);
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        static GameObject mDebugFilesObj = null;
        /// <summary>
        /// The simMobile lookup in loadAsset calls GetComponent&lt;abContainer&gt; on this object,
        /// so it has to carry that component.
        /// </summary>
        public static void setDebugFilesObj(GameObject dbgFilesObj) {
            mDebugFilesObj = dbgFilesObj;
        }

        public static UnityEngine.Object loadAsset<T>(string path, string ext="", string abFile = null) where T:UnityEngine.Object{
            UnityEngine.Object obj = null;
            // The lookup uses only the file name, so "ui/btn" and "fx/btn" resolve to the same
            // object.
            if (simMobile && mDebugFilesObj != null) {
                var abc = mDebugFilesObj.GetComponent<abContainer>();
                obj = abc.getObject(System.IO.Path.GetFileName(path));
                if (obj != null) return obj;
            }
            if (useAssetBundle) {
                string onlyName = null;
                // With abFile, the bundle is chosen by abFile and the asset by the path's file
                // name. For example, path "ui/btn" with abFile "ui/common" loads asset "btn" from
                // "ui/common.ab". Without it, the bundle is "ui/btn.ab" and onlyName stays null.
                if (!string.IsNullOrEmpty(abFile)) {
                    onlyName = System.IO.Path.GetFileName(path);
                    path = abFile;
                }
                abFile = path + ".ab";
                // load local asset.
                abLoader.loadDependBundleLocal(abFile);
                obj = abLoader.loadAssetLocal(abFile, onlyName, typeof(T));
                if (obj != null) return obj;
            }
            obj = (UnityEngine.Resources.Load(path, typeof(T)));
            if (obj == null) {
                Debug.LogWarning("Resource.Load() Failed: "+path);
            }
            return obj;
        }

        /// 实例化
        public static GameObject instancePrefab(string prefabPath, GameObject parent) {
            // Returns null after logging when the asset is not found or instantiation throws.
            GameObject go = null;
            try {
                var prefabObj = loadAsset<GameObject>(prefabPath, ".prefab");
                if (prefabObj != null) {
                    go = UnityEngine.Object.Instantiate(prefabObj) as GameObject;
                    go.name = System.IO.Path.GetFileNameWithoutExtension(prefabPath);
                    if (parent != null) {
                        // Assigning transform.parent keeps the world transform, which would change
                        // the local values. Saving and restoring them keeps the prefab's own
                        // offset and scale under the new parent.
                        Vector3 oldPos = go.transform.localPosition;
                        Vector3 oldScl = go.transform.localScale;
                        go.transform.parent = parent.transform;
                        go.transform.localPosition = oldPos;
                        go.transform.localScale = oldScl;
                        go.layer = parent.layer;
                    }
                } else {
                    Debug.LogError("FILE NOT FOUND: "+prefabPath);
                }
            } catch (Exception e) {
                Debug.LogError("File: "+prefabPath+":"+e);
            }

            return go;
        }

        public static UIAtlas loadAtlas(string path, string ext=".prefab") {
            GameObject obj = loadAsset<GameObject>(path, ext) as GameObject;
            utils.assert(obj!=null, string.Format("Atlas {0} NOT FOUND!", path));
            return utils.initComponent<UIAtlas>(obj.transform);
        }

        public static Texture loadTexture(string path, string ext=".png") {
            Texture tex = loadAsset<Texture>(path, ext) as Texture;
            return tex;
        }

        public static AudioClip loadAudioClip(string path, string ext=".ogg") {
            return loadAsset<AudioClip>(path, ext) as AudioClip;
        }

        /// 实例化
        public static GameObject instance(GameObject template, string name, GameObject parent, float x = 0, float y = 0, float z = 0) {
            // Without a parent, the position given is applied in world space.
            GameObject go = UnityEngine.Object.Instantiate(template) as GameObject;
            if (name != null) go.name = name;
            if (parent != null) go.transform.parent = parent.transform;

            go.transform.localPosition = new Vector3(x, y, z);

            return go;
        }

        /// 释放内存
        public static void unload() {
            // The garbage collector runs first so that assets referenced only by collected managed
            // objects count as unused when UnloadUnusedAssets runs.
            System.GC.Collect();
            UnityEngine.Resources.UnloadUnusedAssets();
        }

        /// 删除所有子节点
        public static void destroyAllChilds(GameObject parentObj) {
            // Destroy is deferred to the end of the frame, so enumerating children while
            // destroying them is allowed. The children still exist until then.
            foreach (Transform child in parentObj.transform) {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
        public static void destroyAllChildsImmediate(GameObject parentObj) {
            // Goes backwards because DestroyImmediate removes the child at once and shifts the
            // indices of the ones after it.
            for (int i = parentObj.transform.childCount - 1; i >= 0; i--) {
                UnityEngine.Object.DestroyImmediate(parentObj.transform.GetChild(i).gameObject);
            }
        }

        public static void destroy(GameObject go) {
            UnityEngine.Object.DestroyObject(go);
        }
        public static void destroyImmediate(GameObject go) {
            UnityEngine.Object.DestroyImmediate(go);
        }

        public static T[] tb2array<T>(LuaTable tb) {
            // Size comes from the key count, and order follows Values enumeration, not numeric
            // keys. A value that is not a T makes the cast throw.
            T[] array = new T[tb.Keys.Count];
            int i = 0;
            foreach (object item in tb.Values) {
                array[i++] = (T)item;
            }
            return array;
        }

        public static LuaTable tb(string tbName) {
           return sLua.GetTable(tbName);
        }

        /// <summary>
        /// Get the time a animation(direct child in the gameobject) takes.
        /// </summary>
        /// <returns>The time(seconds).</returns>
        /// <param name="go">the GameObject which contains an animation component.</param>
        public static float animationTime(GameObject go) {
            // Reads the Animation on go itself, not on a child. It returns 0 when there is no
            // component or no default clip, but only a missing component is logged.
            Animation anim = go.GetComponent<Animation>();
            if (anim == null) Debug.LogWarning("no animation component in gameobject: "+go);
            return (anim == null || anim.animation == null || anim.animation.clip == null) ? 0 : anim.animation.clip.length;
        }
    }

}
