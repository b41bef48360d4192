/*
 * Loads asset bundles from a local save directory, falls back to downloading them from a server,
 * and keeps loaded bundles in a time-limited cache. File bytes go through decompress, a keyed XOR
 * pass when isCustomCompress is set, before an AssetBundle is created. The async path does this
 * work on ThreadManager worker threads that init creates, so init must run before
 * loadBundleLocalAsync. abHandles and abTouchLists share the same cache entries: a lookup moves
 * its entry to the front, and update unloads entries whose keepTime has passed since they were
 * last touched. abInfos holds the dependency table used to load or collect a resource's depended
 * bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class abLoader : MonoBehaviour
{
	public const string AB_EXT = "ab";
	/// <summary>
	/// Measured in the same units as mitevex.utils.tick differences. This is the default keepTime,
	/// and divided by 60 it sets the interval between sweeps in update.
	/// </summary>
	public const int BUNDLE_KEEPTIME = 600;
	public static string abSrcDir = "absrc";
	public static string abDir = "ab";
	public static string serverURL = "http://127.0.0.1/ab";
	private static byte[] CRYPT_KEY = new byte[] {
		0x00,
		0x00,
		0x00,
		0x00,
		0x00
	};
	/// <summary>
	/// Kept beside CRYPT_KEY and reassigned with it in init, so the modulo in encode and decode
	/// always uses the current key's length.
	/// </summary>
	private static int CRYPT_KEY_LEN = CRYPT_KEY.Length;
	public static bool isCustomCompress = true;
	public static bool UncompressedAssetBundle = false;
	/// <summary>
	/// Entries are lowercase prefixes. getBuildAsDirFile and isBuildAsDir lowercase their input
	/// before calling StartsWith, so every entry must be lowercase, and addBuildAsDir makes sure of
	/// that.
	/// </summary>
	public static List<string> buildAsDirs = new List<string> {
		(GameMain.LUA_DIR + "data").ToLower(),
		(GameMain.LUA_DIR + "level").ToLower(),
		(GameMain.LUA_DIR + "script").ToLower(),
		(GameMain.LUA_DIR + "wnd").ToLower()
	};

	private static mitevex.ThreadManager mTM;

	private static int downSeq = 0;

	private static Dictionary<string, abCache>	abHandles	= new Dictionary<string, abCache>();
	private static LinkedList<abCache>			abTouchLists= new LinkedList<abCache>();

	private static float lastUpdate = 0;

	public static abInfoManager		abInfos;

	public static string savePath
	{
		get {
			return Path.Combine(mitevex.utils.savePath, abDir);
		}
	}
	public static void	addBuildAsDir(string rpath)	{ buildAsDirs.Add(rpath.ToLower()); }
	/// <summary>
	/// get dir info assetbundle package-in file fullname.
	/// </summary>
	/// <param name="rpath"></param>
	/// <returns></returns>
	public static string	getBuildAsDirFile(string rpath)
	{
		// Returns the first matching entry, so every file under a listed directory maps to that
		// one directory name. For example, with an entry "x/data", the path "X/Data/a.lua" gives
		// "x/data". A path that matches no entry comes back unchanged, in its original case.
		string lowerpath = rpath.ToLower();
		foreach (string p in buildAsDirs) {
			if (lowerpath.StartsWith(p))
				return p;
		}
		return rpath;
	}

	public static bool isBuildAsDir(string rpath)
	{
		string lowerpath = rpath.ToLower();
		foreach (string p in buildAsDirs) {
			if (lowerpath.StartsWith(p))
				return true;
		}
		return false;
	}
	
	public static byte[] encode(byte[] bytes)
	{
		int len = bytes.Length;
		// XOR is its own inverse, so encode and decode run the same loop. Only bytes before index
		// 1024 are touched, and the array passed in is changed and returned.
		for (int i = 0; i < 1024 && i < len; ++i) {
			bytes[i] = (byte)(bytes[i] ^ CRYPT_KEY[(i++) % CRYPT_KEY_LEN]);
		}
		return bytes;
	}

	public static byte[] decode(byte[] bytes)
	{
		int len = bytes.Length;
		for (int i = 0; i < 1024 && i < len; ++i) {
			bytes[i] = (byte)(bytes[i] ^ CRYPT_KEY[(i++) % CRYPT_KEY_LEN]);
		}
		return bytes;
	}

	public static void compressFile(string path)
	{
		// The file is rewritten where it lies; when isCustomCompress is false it is left
		// untouched.
		if (isCustomCompress) {
			byte[] bytes = mitevex.utils.loadFile(path);
			mitevex.utils.saveFile(path, encode(bytes));
		}
	}

	public static byte[] decompress(byte[] bytes)
	{
		if (isCustomCompress) {
			return decode(bytes);
		} else {
			return bytes;
		}
	}

	public static void init(string abSrcBaseDir, string abBaseDir, string abServerURL = null, string cryptKey = null)
	{
		// abSrcDir gets an "Assets/" prefix, while abDir stays relative and is later joined to the
		// save and data roots.
		abSrcDir = "Assets/" + abSrcBaseDir;
		abDir = abBaseDir;
		if (!string.IsNullOrEmpty(abServerURL)) {
			serverURL = abServerURL;
		}
		// A null cryptKey keeps the current key, and the LZMA helper below is given whichever key
		// is then in use.
		if (cryptKey != null) {
			CRYPT_KEY = mitevex.utils.str2bytes(cryptKey);
			CRYPT_KEY_LEN = CRYPT_KEY.Length;
		}

		SevenZip.Compression.LZMA.Helper.initKey(CRYPT_KEY);

		// Eight worker threads each run onWork_LoadAssetBundle on the work objects that
		// pushWorkObj queues.
		mTM = new mitevex.ThreadManager(new mitevex.ThreadManager.onWorkDelegate(onWork_LoadAssetBundle));
		mTM.createThreads(8);
	}

	public static System.Object onWork_LoadAssetBundle(System.Object work)
	{
		mitevex.ThreadManager.WorkObject wo = work as mitevex.ThreadManager.WorkObject;
		string path = wo.req as string;
		// Runs on a worker thread, so reading and decoding stay off the main thread. finished is
		// set after ret because loadBundleLocalAsync polls finished and then reads ret.
		if (!string.IsNullOrEmpty(path)) {
			byte[] bytes = mitevex.utils.loadFile(path);
			if (bytes != null) {
				wo.ret = decompress(bytes);
			} else {
				wo.ret = null;
				Debug.LogWarning("onWork_LoadAssetBundle() failed: " + path);
			}
			wo.finished = true;
		}
		return null;
	}

	public static void deinit()
	{
		foreach (KeyValuePair<string, abCache> kv in abHandles) {
			// Unload(false) frees each bundle while leaving assets already loaded from it alive.
			kv.Value.handle.Unload(false);
		}
		abHandles.Clear();
		abTouchLists.Clear();
	}

	public static string	srcPath(string rpath) { return Path.Combine(abSrcDir, rpath); }
	public static string	destPath(string rpath = null) {
		// With a null rpath the result is the bundle directory under dataPath itself.
		if (rpath == null)
			return Path.Combine(mitevex.utils.dataPath, abDir);
		else
			return Path.Combine(Path.Combine(mitevex.utils.dataPath, abDir), rpath);
	}

	public delegate void onDownloadDelegate(string error);
	public delegate void onDownloadInitDelegate(WWW www);

	public static IEnumerator download(string abFile, string destFile = null, onDownloadDelegate cb = null, onDownloadInitDelegate cbInit = null)
	{
		// destFile only renames the saved copy; the URL is always built from abFile.
		if (destFile == null) {
			destFile = abFile;
		}
		string url = abURL(abFile);

		WWW www = new WWW(url);

		// cbInit receives the request before it is awaited, for example so the caller can poll its
		// progress.
		if (cbInit != null) {
			cbInit(www);
		}

		float t = mitevex.utils.tick;
		yield return www;
		// downSeq counts completed downloads and is used only to number the slow-download warning.
		++downSeq;
		if (mitevex.utils.tick - t >= 8f) {
			Debug.LogWarning(downSeq + " - long download file: " + abFile);
		}

		string error = null;
		// On an HTTP error nothing is saved. Either way, cb gets null on success and error text on
		// failure.
		if (www.error != null) {
			error = www.error;
		} else {
			if (!mitevex.utils.saveFile(abFilePath(destFile), www.bytes)) {
				error = "save failed, file: " + abFilePath(destFile);
			}
		}
		if (error != null) {
			Debug.LogWarning("downlaod failed: " + url);
		}

		if (cb != null) {
			cb(error);
		}
		www = null;
		yield return 0;
	}

	public delegate void onLoadBundle(AssetBundle bundle);
	
	public IEnumerator abLoad(string abFile, onLoadBundle cb)
	{
		// Tries the saved local copy first and falls back to the server only if no bundle could be
		// created from it.
		AssetBundle bundle = null;
		bool forceDownload = false;

		string abPath = abFilePath(abFile);
		byte[] bytes = mitevex.utils.loadFile(abPath);
		if (bytes != null && !forceDownload) {
			AssetBundleCreateRequest acr = AssetBundle.CreateFromMemory(decompress(bytes));
			yield return acr;
			bundle = acr.assetBundle;
		}

		if (bundle == null) {
			string url = abURL(abFile);
			WWW www = new WWW(url);
			float t = 0;
			// The timeout adds up Time.deltaTime once per frame, so it counts 5 seconds of frame
			// time.
			while (!www.isDone && www.error == null && t < 5f) {
				t += Time.deltaTime;
				yield return 0;
			}
			if (www.error != null || t >= 5f) {
				Debug.LogWarning("downlaod failed: " + url);
				www.Dispose();
				cb(null);
				yield break;
			}
			// The bytes are saved before they are decoded, so the stored file matches what the
			// server sent, which is the form the local branch above decodes on the next load.
			mitevex.utils.saveFile(abPath, www.bytes);
			AssetBundleCreateRequest acr = AssetBundle.CreateFromMemory(decompress(www.bytes));
			yield return acr;
			bundle = acr.assetBundle;
		}

		// cb receives null when neither source produced a bundle.
		cb(bundle);
	}

	public void abLoadBundle(string abFile, onLoadBundle cb)
	{
		StartCoroutine(abLoad(abFile, bundle =>{
			cb(bundle);
		}));
	}

	private static abCache getAbCache(string abFile)
	{
		abCache ac = null;
		// A hit resets touchTime and moves the node to the front, so the list runs from most to
		// least recently used.
		if (abHandles.TryGetValue(abFile, out ac)) {
			ac.touchTime = mitevex.utils.tick;
			if (ac.node != abTouchLists.First) {
				abTouchLists.Remove(ac.node);
				ac.node = abTouchLists.AddFirst(ac);
			}
			return ac;
		}
		return null;
	}

	private static void addAbCache(string abFile, AssetBundle ab, float keepTime)
	{
		// The new entry goes to the front of the list. abHandles.Add throws on a key that already
		// exists, so callers check getAbCache first.
		abCache ac = new abCache();
		ac.abFile = abFile;
		ac.handle = ab;
		ac.touchTime = mitevex.utils.tick;
		ac.keepTime = keepTime;
		ac.node = abTouchLists.AddFirst(ac);
		abHandles.Add(abFile, ac);
	}

	public delegate void onLoadBundleAsyncDelegate(AssetBundle ab);

	public static IEnumerator loadBundleLocalAsync(string abFile, onLoadBundleAsyncDelegate cb = null, float keepTime = BUNDLE_KEEPTIME)
	{
		abCache ac = getAbCache(abFile);
		if (ac != null) {
			if (cb != null) cb(ac.handle);
		} else {
			byte[] bytes = null;
			string abPath = abFilePath(abFile);
			string error = null;

			mitevex.ThreadManager.WorkObject wo = mTM.pushWorkObj(abPath);
			while (!wo.finished) {
				yield return null;
			}
			// The worker has already run decompress on these bytes, so CreateFromMemory takes them
			// as they are.
			bytes = wo.ret as byte[];

			AssetBundle ab = null;
			if (bytes != null) {
				AssetBundleCreateRequest acr = AssetBundle.CreateFromMemory(bytes);
				yield return acr;
				ab = acr.assetBundle;
			} else {
				Debug.LogWarning("loadBundleLocalAsync() failed: " + abPath + " (" + abFile + ") error: " + error);
			}

			if (ab != null) {
				// another load of the same bundle may have cached it meanwhile
				ac = getAbCache(abFile);
				// If the bundle was cached in the meantime, the freshly created copy is unloaded
				// and the cached handle goes to cb, so addAbCache never sees a duplicate key.
				if (ac == null) {
					addAbCache(abFile, ab, keepTime);
				} else {
					ab.Unload(false);
					ab = ac.handle;
				}
			}

			if (cb != null)
				cb(ab);
		}
	}

	/// <summary>
	/// The synchronous counterpart: it reads and decodes on the calling thread and uses
	/// CreateFromMemoryImmediate. It returns null when the file is missing or no bundle can be
	/// created from it.
	/// </summary>
	public static AssetBundle loadBundleLocal(string abFile, float keepTime = BUNDLE_KEEPTIME)
	{
		// find in cache
		abCache ac = getAbCache(abFile);
		if (ac != null) {
			return ac.handle;
		}

		string abPath = abFilePath(abFile);
		byte[] bytes = mitevex.utils.loadFile(abPath);
		AssetBundle ab = null;
		if (bytes != null) {
			ab = AssetBundle.CreateFromMemoryImmediate(decompress(bytes));
		} else {
			Debug.LogWarning("loadBundleLocal() failed: " + abPath + " (" + abFile + ")");
		}

		if (ab != null) {
			addAbCache(abFile, ab, keepTime);
		}

		return ab;
	}

	public static void update()
	{
		// BUNDLE_KEEPTIME / 60 is integer division, 600 / 60 = 10, so a sweep runs at most once
		// per 10 tick units however often update is called.
		if (mitevex.utils.tick - lastUpdate >= BUNDLE_KEEPTIME / 60) {
			lastUpdate = mitevex.utils.tick;
			LinkedListNode<abCache> node, prev;
			// Walks from the least recently touched end and saves Previous first, so removing the
			// current node does not break the walk. Every node is checked because keepTime can
			// differ per entry. For example, an entry touched at 100 with keepTime 600 is unloaded
			// at the first sweep where tick is at least 700.
			for (node = abTouchLists.Last; node != null; node = prev) {
				prev = node.Previous;
				abCache ac = node.Value;
				if (mitevex.utils.tick - ac.touchTime >= ac.keepTime) {
					ac.handle.Unload(false);
					abTouchLists.Remove(node);
					abHandles.Remove(ac.abFile);
				}
			}
		}
	}

	/// <summary>
	/// node points to the entry's own place in abTouchLists, so getAbCache and update can move or
	/// remove it without searching.
	/// </summary>
	public class abCache
	{
		public string abFile;
		public AssetBundle handle;
		public float touchTime;
		public float keepTime;
		public LinkedListNode<abCache> node;
	}

	public delegate void onLoadAsset(UnityEngine.Object asset);

	public void abLoadAsset(string abFile, string assetName, Type type, onLoadAsset cb = null)
	{
		// This path bypasses the cache. The bundle is unloaded with false right after cb, so the
		// asset handed to cb stays usable. On a failed load cb is never called.
		StartCoroutine(abLoad(abFile, bundle => {
			if (bundle != null) {
				UnityEngine.Object asset;
				if (string.IsNullOrEmpty(assetName)) {
					asset = bundle.mainAsset;
				} else {
					asset = bundle.Load(assetName, type);
				}
				if (cb != null) cb(asset);
				bundle.Unload(false);
			}
		}));
	}
	/// <summary>
	/// 创建空AssetBundleInfos
	/// </summary>
	/// <returns></returns>
	public static void newAbInfos()
	{
		abInfos = new abInfoManager();
	}

	public static bool	loadAbInfos(string fullpath = null)
	{
		if (string.IsNullOrEmpty(fullpath)) {
			fullpath = abFilePath(GameMain.AB_INFOFILE);
		}
		// abInfos is replaced by whatever abInfoManager.load puts in its out parameter.
		return abInfoManager.load(fullpath, out abInfos);
	}
	/// <summary>
	/// 保存AssetBundleInfos
	/// </summary>
	/// <returns><c>true</c>, if ab infos was saved, <c>false</c> otherwise.</returns>
	/// <param name="fullpath">Fullpath.</param>
	public static bool	saveAbInfos(string fullpath)
	{
		return abInfos.save(fullpath, true);
	}

	public static void	loadDependBundleLocal(string rpath)
	{
		// Only the direct dependencies listed for rpath are loaded, each into the cache with the
		// default keep time. Nothing is loaded when rpath has no info.
		abInfo ai = abInfos.getInfo(rpath);
		if (ai != null)	{
			foreach (var kv in ai.depBundles)
				loadBundleLocal(kv.Key);
		}
	}

	public static void	collectDependBundles(ref HashSet<string> abFiles, string rpath)
	{
		// Names go into the caller's set, so a bundle shared by several resources is added once.
		abInfo ai = abInfos.getInfo(rpath);
		if (ai != null)	{
			foreach (var kv in ai.depBundles)
				abFiles.Add(kv.Key);
		}
	}

	public static UnityEngine.Object loadAssetLocal(string abFile, string assetName, Type type)
	{
		// Goes through the cache, so repeated calls reuse one bundle. An empty assetName selects
		// mainAsset.
		AssetBundle ab = loadBundleLocal(abFile);
		if (ab != null) {
			if (string.IsNullOrEmpty(assetName)) {
				return ab.mainAsset;
			} else {
				return ab.Load(assetName, type);
			}
		}
		return null;
	}

	public void dumpBundle(string abFile)
	{
		StringWriter sb = new StringWriter();
		// Logging happens inside the callback once the coroutine finishes. After a failed load,
		// only the file name and an empty listing are logged.
		abLoadBundle(abFile, bundle => {
			if (bundle != null)	{
				var objs = bundle.LoadAll();
				sb.WriteLine("objs Length:" + objs.Length);
				for (int i = 0; i < objs.Length; ++i)
				{
					sb.WriteLine("OBJ: " + objs[i]);
				}
				bundle.Unload(false);
			}
			Debug.Log("dumpBundle: " + abFile + "\n" + sb.ToString());
		});
	}
	
	public string assetName(string assetPath)
	{
		return Path.GetFileNameWithoutExtension(assetPath);
	}

	public static string abFilePath(string abFile)
	{
		return Path.Combine(savePath, abFile);
	}

	public static string abURL(string abPath)
	{
		// Trailing slashes are trimmed first, so "base/" with "ui.ab" gives "base/android/ui.ab".
		return serverURL.TrimEnd('/') + "/android/" + abPath;
	}

	public static abLoader newInstance(GameObject parent = null)
	{
		if (parent == null) {
			// With no parent given, the loader attaches to whatever GameObject FindObjectOfType
			// returns first.
			parent = (GameObject)FindObjectOfType(typeof(GameObject));
		}
		abLoader abloader = mitevex.utils.tryComponent<abLoader>(parent);
		return abloader;
	}
}
