/*
 * Boots the game from a Unity scene object and then acts as a static facade that Lua scripts and
 * other C# code call into. Start registers the hooks used by the UI, effect and Lua layers and
 * reads the selected profile. It then runs initRoutine, which waits for the Facebook SDK, loads
 * the core asset bundles in order and runs the Lua globals and gameInit; only after that does
 * Update call Lua's gameUpdate each frame. Most helpers are static and reach the single instance
 * through inst. Object, effect and sound helpers build prefab or file paths from numeric ids and
 * parent new objects under spawnParent by default. Character searches share two static result
 * lists, and Android calls route their replies back through onJavaCall by sequence number.
 */
using Facebook.MiniJSON;
using LuaInterface;
using mitevex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 1591

public class GameMain : MonoBehaviour {

    /// <summary>
    /// Handed to utils.cryptInit in init, which backs the encrypt and decrypt calls in prefSave and
    /// prefLoad; CRYPT_KEY is also passed to abLoader.init.
    /// </summary>
    public const string CRYPT_KEY = "CRYPTKEY";
    public const string CRYPT_IV  = "CRYPT_IV";

    /// <summary>
    /// Bundle source and output folders and the info file name that abLoader works from;
    /// AB_MONOFILE concatenates to "0/cs.ab".
    /// </summary>
    public const string AB_SRC_DIR       = "1res/";
    public const string AB_DIR           = "2ab/";
    public const string AB_INFOFILE      = "abInfos.bytes";
    public const string AB_CORE_DIR      = "0/";
    public const string AB_MONOFILE      = AB_CORE_DIR + "cs.ab";
    
    /// <summary>
    /// Folder prefixes put in front of generated file names: createObject uses chr/, playEffect
    /// eff/, createStage scene/, loadAtlas atlas/, and PREFAB_UI_DIR goes to LuaWin.init.
    /// </summary>
    public const string PREFAB_CHAR_DIR   = "chr/";
    public const string PREFAB_EFFECT_DIR = "eff/";
    public const string PREFAB_STAGE_DIR  = "scene/";
    public const string PREFAB_UI_DIR     = "ui/";
    public const string ATLAS_DIR         = "atlas/";
    public const string ATLAS_ICON_DIR    = "0/";

    public const string TEXTURE_DIR       = "0/texture/";
    
    /// <summary>
    /// Joined with a bare name by playSound, playMusic and playVoice; for example playSound(5)
    /// requests "audio/sound/0005" with the ".ogg" extension passed on to AudioManager.
    /// </summary>
    public const string SOUND_DIR         = "audio/sound/";
    public const string MUSIC_DIR         = "audio/music/";
    public const string VOICE_DIR         = "audio/voice/";

    public const string STORY_DIR = "story/";

    /// <summary>
    /// Only the numeric value matters. profileTypeInt selects the entry in profileAsset and
    /// prefixes every PlayerPrefs key, so renumbering a member points an install at a different
    /// profile and a different set of saved preferences.
    /// </summary>
    public enum ProfileType {
        _1_Local = 1,
        _2_Dev202,
        _3_Public118,
        _4_Galletec,
        _5_GalletecTest,
        _6_raser,
        _7_mle,
        _8,
        _9,
        _10,
    }

    /// <summary>
    /// Start assigns this before calling init; deinit clears it so a later instance can take over.
    /// </summary>
    private static GameMain mInstance;

    /// <summary>
    /// When false, no bundles load: loadBundleAsync answers Lua with false, loadTexture reads from
    /// TEXTURE_DIR, and abVersion reports "999".
    /// </summary>
    [HideInInspector]
    public bool useAssetBundle;
    [HideInInspector]
    public bool simMobileDownload;
    [HideInInspector]
    public ProfileType profileType = ProfileType._1_Local;
    /// <summary>
    /// JSON text parsed by the profile getter; it must contain an entry for profileTypeInt, or
    /// profile returns null and init fails while reading it.
    /// </summary>
    public TextAsset profileAsset;
    public UICamera UI_Camera;
    public UICamera Stage_Camera;
    public string EntryWndName;

    /// <summary>
    /// Looks up the scene object named _gamemain on first use and gets its GameMain through
    /// utils.initComponent; every static helper that touches inst depends on this lookup.
    /// </summary>
    public static GameMain inst {
        get {
            if (mInstance == null) {
                var obj = GameObject.Find("_gamemain");
                if (obj == null) {
                    Debug.LogError("can't find gameobject name _gamemain.");
                }

                mInstance = mitevex.utils.initComponent<GameMain>(obj.transform);
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Set in Start and resetSpawnParent, cleared by deinit. spawnParent is the default parent for
    /// created objects and effects, and it is the root that every character search walks.
    /// </summary>
    public static UICamera uiCamera;
    public static UICamera stageCamera;
    public static GameObject spawnParent;
    public static GameObject spawnParentUI;
    public static mitevex.http svrGame;
    private static mitevex.AudioManager mAudioMag;

    public static bool FBEnable;

    /// <summary>
    /// Bit set of INITFLAG_* values. setInitFlag only ORs bits in, so a flag stays set for the life
    /// of the component.
    /// </summary>
    private int initFlag;
    /// <summary>
    /// Count of core bundles loaded so far. It is a float so loadingProcess divides without integer
    /// truncation.
    /// </summary>
    private float loadingCount;

    [HideInInspector]
    public abLoader loader;
    /// <summary>
    /// Becomes true at the end of gameInit; until then Update skips the Lua gameUpdate call.
    /// </summary>
    private bool gameInited;

    private static gcObject mgcStageCamera;

	[Tooltip("戰鬥音樂, 以 bXXX 開頭, 要填對數量")]
	public int battleMusicNum;
	[Tooltip("一般背景音樂, 以 nXXX 開頭, 要填對數量")]
	public int normalMusicNum;

    /// <summary>
    /// LUA_SRCDIR evaluates to "Scripts/lua/"; LoadLuaSource puts LUA_DIR in front of every
    /// requested script path.
    /// </summary>
    public static string LUA_DIR         = "lua/";
    public static string LUA_SRCDIR      = "Scripts/" + LUA_DIR;
    public static string LUA_WND_DIR     = "wnd/";
    public static string LUA_WNDPREFAB_DIR = "wnd/";
    public static string LUA_GLOBAL_FILE = "script/globals.lua";

    [NonSerialized]
    private static Dictionary<string, System.Object> mProfile = null;
    /// <summary>
    /// Optional Lua source that gameInit runs right after the Lua gameInit function; null or empty
    /// runs nothing.
    /// </summary>
    public static string pushLuaCode = null;
    /// <summary>
    /// Loaded one after another by loadCoreAbs before Lua starts, so scripts, data, fonts, core
    /// atlases and the waiting and message-box windows exist when gameInit runs. Its 11 entries are
    /// the denominator of loadingProcess, and isCoreAb matches against them.
    /// </summary>
    public static string[] coreAbs = new string[] {
        AB_CORE_DIR + "abScripts.ab",
        AB_CORE_DIR + "abFonts.ab",
        AB_CORE_DIR + "core.ab",

        ATLAS_DIR + ATLAS_ICON_DIR + "at_Core.ab",
        ATLAS_DIR + ATLAS_ICON_DIR + "at_Core2.ab",
        ATLAS_DIR + ATLAS_ICON_DIR + "at_Core3.ab",
        ATLAS_DIR + ATLAS_ICON_DIR + "at_Core4.ab",

        LUA_DIR + "script.ab",
        LUA_DIR + "data.ab",
        LUA_WNDPREFAB_DIR + "lwWaiting.ab",
        LUA_WNDPREFAB_DIR + "lwMsgBox.ab",
    };

    /// <summary>
    /// Subset of coreAbs that isStreamingAb recognises by exact, case-sensitive path, so
    /// "0/core.ab" matches and "0/Core.ab" does not.
    /// </summary>
    public static string[] streamingAbs = new string[] {
        AB_CORE_DIR + "abFonts.ab",
        AB_CORE_DIR + "core.ab",
    };

    public const int ATTOBJ_SHOOT_SPEED = 2000;
    public const int ATTOBJ_THROW_SPEED = 1200;
    public const int ATTOBJ_LIFETIME    = 3;

    public const int ALIGN_NEUTRAL = 0;
    public const int ALIGN_HOME    = 1;
    public const int ALIGN_FOE     = 2;
    public const int ALIGNMASK_ALL = 0xFFFF;

    /// <summary>
    /// GameObject layers: createStage puts the spawn node on LAYER_STAGE and spawnUI on LAYER_UI.
    /// </summary>
    public const int LAYER_STAGE = 0;
    public const int LAYER_FX   = 1;
    public const int LAYER_UI   = 5;
    public const int LAYER_DRAG = 8;
    public const int LAYER_ALIGN_HOME    = 9;
    public const int LAYER_ALIGN_FOE     = 10;
    public const int LAYER_ALIGN_NEUTRAL = 11;

    /// <summary>
    /// Render-order and depth bands. Hp bars, bubbles and arrow panels are created at the fixed
    /// values here, and effects fall back to PLANE_EFFECT when no parent order is found.
    /// </summary>
    public const int PLANE_SHADOW   = 950;
    public const int PLANE_OBJ      = 1000;
    public const int PLANE_CHAR     = 1000;
    public const int PLANE_CHAR_MAX = 11000;
    public const int PLANE_HPBAR    = 12000;
    public const int PLANE_BUBBLE   = 12100;
    public const int PLANE_ARROW    = 12200;
    public const int PLANE_POPUPWIN = 15000;
    public const int PLANE_EFFECT   = 20000;
    public const int PLANE_TOOLTITLE= 20001;
    public const int PLANE_DRAG     = 29980;
    public const int PLANE_ANNOUNCE = 30999;
    public const int PLANE_MAXTOP   = 31000;

    // Widget depth steps (LuaWin.addDepthAll) for an NPC's message bubble and arrow, above the rest of their panel.
    public const int DEPTH_NPC_BUBBLE = 10;
    public const int DEPTH_NPC_ARROW  = 20;

    /// <summary>
    /// getIconInfo tests these from the highest down: an id of 30000 or more is a teach icon,
    /// 20000–29999 a treasure icon, 10000–19999 a player icon, and anything lower a core icon.
    /// </summary>
    public const int ICON_PLAYER = 10000;
    public const int ICON_TREASURE = 20000;
    public const int ICON_TEACH = 30000;

    /// <summary>
    /// INITFLAG_PATCH_COMPLETE (0x0E) is PATCH | LOADAB | LOGO_STORY.
    /// isInited(INITFLAG_PATCH_COMPLETE) is true only once all three bits are set, while
    /// initRoutine itself sets only FBINIT and LOADAB.
    /// </summary>
    public const int INITFLAG_FBINIT         = 0x01;
    public const int INITFLAG_PATCH          = 0x02;
    public const int INITFLAG_LOADAB         = 0x04;
    public const int INITFLAG_LOGO_STORY     = 0x08;
    public const int INITFLAG_PATCH_COMPLETE = 0x0E;

    public const int INITFLAG_GAMEMAIN_INIT  = 0x01;

    /// <summary>
    /// Bits 0x30000 mark a character, and the low 16 bits give its kind (1 NPC, 2 hero, 4 castle),
    /// which isNpc, isHero and isCastle compare after masking with 0xFFFF. OBJCLASS_OBJ lacks bit
    /// 0x20000, so isChar rejects plain objects and bubbles.
    /// </summary>
    public const int OBJCLASS_OBJ            = 0x10000;
    public const int OBJCLASS_OBJ_BUBBLE     = 0x10001;

    public const int OBJCLASS_CHAR           = 0x30000;
    public const int OBJCLASS_CHAR_NPC       = 0x30001;
    public const int OBJCLASS_CHAR_HERO      = 0x30002;
    public const int OBJCLASS_CHAR_CASTLE    = 0x30004;

    /// <summary>
    /// Passed to gcChar.isClassMask as objClassMask. OBJCLASSMASK_CHAR_NOCASTLE carries low bits 1
    /// and 2 but not the castle bit 4; the random and castle-centred searches pass it.
    /// </summary>
    public const int OBJCLASSMASK_CHAR       = 0x3FFFF;
    public const int OBJCLASSMASK_CHAR_NOCASTLE = 0x30003;

    /// <summary>
    /// The targetType values getCharsByType switches on; any other value is logged and mChars is
    /// returned as it stands.
    /// </summary>
    private const int TARGET_ALL         = 1;
    private const int TARGET_HOME        = 2;
    private const int TARGET_FOE         = 3;
    private const int TARGET_RANDOM      = 4;
    private const int TARGET_RANDOM_HOME = 5;
    private const int TARGET_RANDOM_FOE  = 6;
    private const int TARGET_CASTLE_HOME = 7;
    private const int TARGET_CASTLE_FOE  = 8;
    private const int TARGET_NEAREST_ENEMY = 9;

    /// <summary>
    /// Bit of getCharNum's findFlag that limits the count to characters whose skill is above 0.
    /// </summary>
    private const int FINDTARGET_SPHERO  = 1;
    
    /// <summary>
    /// Result buffers reused by every search. getCharsByRange clears and refills mChars, and
    /// calcCharsByRange does the same with mRangeChars, so a caller must copy a returned list
    /// before starting another search.
    /// </summary>
    private static BetterList<gcChar> mChars = new BetterList<gcChar>();
    private static BetterList<gcChar> mRangeChars = new BetterList<gcChar>();
    /// <summary>
    /// utils.tick of the last posted error report; 0 means none yet, so the first report is never
    /// throttled.
    /// </summary>
    private static float gLastErrorReport = 0;

    // call backs
    [NonSerialized]
    private static Dictionary<int, System.Object> mActivityCallbacks = new Dictionary<int, System.Object>();
    private static System.Object mLastActivityCallback = null;
    public static AndroidJavaObject mCurActivity;

    /// <summary>
    /// Callback type used by javaCallcs. onJavaCall passes a null error when the reply's error
    /// field is empty.
    /// </summary>
    public delegate void javaCallDelegate(string error, string ret);

    public const int APPEVT_PAUSE        = 1;
    public const int APPEVT_BACK_BUTTON  = 2;
    public const int APPEVT_NUM          = 3;
    /// <summary>
    /// Lua handlers indexed by APPEVT_* value; slot 0 is never filled because regAppEvent rejects
    /// 0.
    /// </summary>
    static private System.Object[] appEventLuaFuncs = new System.Object[APPEVT_NUM];

    public int profileTypeInt {
        get {
            return (int)profileType;
        }
    }

    /// <summary>
    /// Creates the AudioManager on the GameMain object on first use, so the first sound or volume
    /// call also resolves inst.
    /// </summary>
    public static mitevex.AudioManager audioMag {
        get {
            if (GameMain.mAudioMag == null) {
                GameMain.mAudioMag = mitevex.AudioManager.create(inst.gameObject);
            }
            return GameMain.mAudioMag;
        }
    }
    
	public static bool UNITY_IOS {
		get {
			return false;
		}
	}

    /// <summary>
    /// Registers the function hooks that the UI, effect and Lua layers call back into (language
    /// strings, atlases, textures, icon lookup, sounds and Lua source loading) before anything
    /// loads. It reads profile, so profileAsset must hold the selected entry, and that entry's
    /// patchURL goes to abLoader.init.
    /// </summary>
    public static void init(bool useAssetBundle, bool simMobile = false) {
        utils.cryptInit(CRYPT_KEY, CRYPT_IV);

        LuaWin.init(LUA_WND_DIR, LUA_WNDPREFAB_DIR, PREFAB_UI_DIR);

        EffectCtrl.sPlaySoundFunc = playSound;

        mitevex.ucBase.sLangStrFunc = langStr;
        mitevex.ucSprite.sLoadAtlasFunc = loadAtlas;
        mitevex.ucTexture.sLoadTextureFunc = loadTexture;
        mitevex.ucSprite.sGetIconInfoFunc = getIconInfo;
        LuaUnity.init(LoadLuaSource, null, useAssetBundle, simMobile);

        Debug.Log(string.Format("Profile: {0} - {1}({2}), agent:{3}", inst.profileTypeInt, profile["name"], profile["id"], profile["agent"]));

        abLoader.init(AB_SRC_DIR, AB_DIR, profile["patchURL"] as string, CRYPT_KEY);
    }

    /// <summary>
    /// Hooks OnLog into Reporter, so errors and exceptions logged from now on become error reports
    /// once svrGame exists.
    /// </summary>
    public void Awake() {
        Debug.Log("===GameMain.Awake()");

        Reporter.OnLog += OnLog;
    }

    public void Start() {
        Debug.Log("===GameMain.Start()");

        // The debug-files object is handed to LuaUnity before init, which passes the same
        // simMobile flag to LuaUnity.init.
        if (simMobileDownload) {
            var debugFilesObj = GameObject.Find("abDebugFiles");
            if (debugFilesObj == null) {
                Debug.LogWarning("can not find abDebugFiles game object!");
            }
            LuaUnity.setDebugFilesObj(debugFilesObj);
        }

        // Set before init because init and profile reach the instance through inst.
        mInstance = this;

        init(useAssetBundle, simMobileDownload);

        // Bundle infos are read only after init has given abLoader its folders and patch URL.
        if (useAssetBundle) {
            abLoader.loadAbInfos();
        }

        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Cameras assigned in the Inspector take priority. Otherwise objects named UICamera and
        // StageCamera are searched, and the result is written to both the field and the static.
        uiCamera = this.UI_Camera;
        if (uiCamera == null) {
            Debug.LogWarning("auto find UI Camera: `UICamera`");
            UI_Camera = uiCamera = mitevex.utils.searchComponent<UICamera>("UICamera");
        }

        stageCamera = this.Stage_Camera;
        if (stageCamera == null) {
            Debug.LogWarning("auto find Stage Camera: `StageCamera`");
            Stage_Camera = stageCamera = mitevex.utils.searchComponent<UICamera>("StageCamera");
        }

        // Needs LuaWin.UIRoot, which is available once LuaWin.init has run inside init.
        resetSpawnParent();

        // Reading audioMag creates the manager as a side effect; null here means creation failed.
        if (audioMag == null) {
            Debug.LogError("game main audio mag failed.");
        }

        StartCoroutine(initRoutine());
    }

    /// <summary>
    /// Runs once from Start and orders startup: Facebook init, billing, waiting for the Facebook
    /// ready callback, core bundles, then gameInit. Any step that never completes halts everything
    /// after it.
    /// </summary>
    IEnumerator initRoutine() {

        // fb should be init before all others
        fb.init(gameObject, () => {
            // The SDK's ready callback sets FBINIT; the loop below polls that bit.
            setInitFlag(INITFLAG_FBINIT);
        }, fbOnHideUnity);

        // Without ggPackageKey the routine ends here, so billing, core bundles and gameInit never
        // run and INITFLAG_LOADAB stays unset.
        if (!profile.ContainsKey("ggPackageKey")) {
            Debug.LogError("ggPackageKey not found.");
            yield break;
        }

        billing.init(profile["ggPackageKey"] as string);

        // Yields one frame at a time until the Facebook callback has set its bit.
        while (!isInited(INITFLAG_FBINIT)) {
            yield return 0;
        }
        
        // Start tick for the timing log; with asset bundles off, the logged time covers no
        // loading.
        var t = mitevex.utils.tick;
        if (useAssetBundle) {
            yield return StartCoroutine(loadCoreAbs());
        }
		
        Debug.Log("loadCoreAbs() time: " + (mitevex.utils.tick - t));

        // setting up lua script
        gameInit();

        // LOADAB is set only after gameInit, so code waiting on this flag finds Lua already
        // initialised.
        setInitFlag(INITFLAG_LOADAB);
        
        yield return 0;
    }

    /// <summary>
    /// Fraction of coreAbs loaded, from 0 to 1; after 4 of the 11 bundles it reads 4/11 ≈ 0.36. It
    /// stays 0 when bundles are off, because loadCoreAbs never runs.
    /// </summary>
    public float loadingProcess {
        get {
            return loadingCount / coreAbs.Length;
        }
    }

    /// <summary>
    /// Loads coreAbs strictly in order, waiting for each bundle's coroutine before starting the
    /// next and counting it only after it finishes.
    /// </summary>
    public IEnumerator loadCoreAbs() {
        loadingCount = 0;
        // 24*60*60 = 86400, passed to abLoader as the keep time for core bundles, in place of the
        // shorter BUNDLE_KEEPTIME default used elsewhere.
        float keepTime = 24 * 60 * 60;

        for (int i=0; i < coreAbs.Length; i++) {
            yield return StartCoroutine(abLoader.loadBundleLocalAsync(coreAbs[i], null, keepTime));
            ++loadingCount;
        }

        yield return 0;

        yield break;
    }

    /// <summary>
    /// Lua entry for loading a bundle. With bundles on, the Lua callback receives the bundle when
    /// the coroutine completes; fnLua is cast to LuaFunction, so it must be a Lua function or null.
    /// </summary>
    public static void loadBundleAsync(string abFile, System.Object fnLua, float keepTime = abLoader.BUNDLE_KEEPTIME) {
        if (inst.useAssetBundle) {
            inst.StartCoroutine(abLoader.loadBundleLocalAsync(abFile, ab => {
                if (fnLua != null) {
                    var func = (LuaFunction)fnLua;
                    func.Call(ab);
                }
            }, keepTime));

        } else {
            // Without bundles the callback gets false at once instead of a bundle, which lets Lua
            // fall back to loose assets.
            if (fnLua != null) {
                var func = (LuaFunction)fnLua;
                func.Call(false);
            }
        }
    }

    public void setInitFlag(int flag) {
        initFlag |= flag;
    }

    /// <summary>
    /// Every requested bit must be set: with initFlag 0x05, isInited(0x04) is true and
    /// isInited(0x0E) is false.
    /// </summary>
    public bool isInited(int flag) {
        return (initFlag & flag) == (flag);
    }

    /// <summary>
    /// Linear, ordinal string match against the coreAbs list.
    /// </summary>
    public static bool isCoreAb(string abFile) {
        for (int i=0; i < coreAbs.Length; i++) {
            if (abFile.Equals(coreAbs[i])) {
                return true;
            }
        }

        return false;
    }

    public static bool isStreamingAb(string abFile) {
        for (int i=0; i < streamingAbs.Length; i++) {
            if (abFile.Equals(streamingAbs[i])) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Resets the statics so a later GameMain starts clean; the profile is parsed again from that
    /// instance's profileAsset on first access. Also shuts down abLoader and billing.
    /// </summary>
    public static void deinit() {
        mProfile = null;
        mInstance = null;
        pushLuaCode = null;
        uiCamera = null;
        stageCamera = null;
        spawnParent = null;
        spawnParentUI = null;
        svrGame = null;
        mAudioMag = null;

        FBEnable = false;

        abLoader.deinit();
        billing.deinit();
    }

    private void OnDestroy() {
        deinit();
    }

    /// <summary>
    /// Runs after the core bundles load. It creates the game server client from the profile's
    /// serverURL, adjusts the dev UI, loads the Lua globals, calls Lua gameInit, runs pushLuaCode,
    /// and finally enables the per-frame Lua update.
    /// </summary>
    public void gameInit() {
        Debug.Log("Game Server URL: " + (string)profile["serverURL"]);
        svrGame = http.createHttp((string)profile["serverURL"], gameObject);

        // The UI root's "dev" child is destroyed in non-debug profiles and shown in debug ones;
        // the (bool) cast needs the profile to carry a "debug" key.
        var go = utils.findChild(LuaWin.UIRoot.transform, "dev", true);
        if (go != null) {
            if (!(bool)profile["debug"]) {
                DestroyImmediate(go.gameObject);
            } else {
                go.gameObject.SetActive(true);
            }
        }
        
        // Globals load first, then the Lua gameInit function is called, then pushLuaCode runs on
        // top of that state.
        loadLua(LUA_GLOBAL_FILE);
        LuaUnity.callLua("gameInit");

        if (!string.IsNullOrEmpty(pushLuaCode)) {
            LuaUnity.doString(pushLuaCode);
        }

        gameInited = true;
    }

    /// <summary>
    /// Parses profileAsset through GameJson on first read and keeps the entry whose id equals
    /// profileTypeInt.
    /// </summary>
    public static Dictionary<string, System.Object> profile {
        get {
            if (mProfile == null) {
                var src    = inst.profileAsset.text;

                var gj     = new GameJson(src);

                var prof   = gj.get(inst.profileTypeInt);
                // Nothing is cached on a miss, so every later read parses the asset again and
                // returns null again.
                if (prof == null) {
                    Debug.LogWarning("profile id " + inst.profileTypeInt + " not defined.(see profile.xls)");
                    return null;
                }

                Debug.LogWarning("current profile id " + inst.profileTypeInt + " loaded.");

                // Gives isExam a default of false so the key is always present once a profile is
                // cached.
                if (!prof.ContainsKey("isExam")) {
                    prof.Add("isExam", false);
                }
                mProfile = prof;
            }

            return GameMain.mProfile;
        }

        set {
            mProfile = value;
        }
    }
    
    public static bool isDebug {
        get {
            if (profile.ContainsKey("debug")) {
                return (bool)profile["debug"];
            }
            return false;
        }
    }

    public static bool isExam {
        get {
            if (profile.ContainsKey("isExam")) {
                return (bool)profile["isExam"];
            }
            return false;
        }
    } 

    /// <summary>
    /// Reports "999" without bundles; otherwise it reads the bundle info version, loading the info
    /// file first if it has not been read.
    /// </summary>
    public static string abVersion {
        get {
            if (!inst.useAssetBundle) {
                return "999";
            }

            if (abLoader.abInfos == null) {
                abLoader.loadAbInfos();
            }
            return abLoader.abInfos.version;
        }
    }

    public static GameObject uiRoot {
        get {
            return LuaWin.UIRoot.gameObject;
        }
    }

    /// <summary>
    /// Turns the UI camera component on or off; uiCamera must have been set by Start.
    /// </summary>
    public static bool uiEnabled {
        get {
            return uiCamera.enabled;
        }

        set {
            uiCamera.enabled = value;
        }
    }

    /// <summary>
    /// Points both spawn parents back at the UI root; after this call both refer to the same
    /// object.
    /// </summary>
    public void resetSpawnParent() {
        spawnParent = mitevex.LuaWin.UIRoot.gameObject;
        spawnParentUI = mitevex.LuaWin.UIRoot.gameObject;
    }

    // Physics
    public static float fixedDeltaTime {
        get {
            return Time.fixedDeltaTime;
        }
    }

    // Game's Main Loop
    public void Update() {
        // Lua gameUpdate starts only after gameInit, while abLoader.update and the back-button
        // check run from the first frame.
        if (gameInited) {
            LuaUnity.callLua("gameUpdate", Time.deltaTime);
        }

        abLoader.update();

        appEventUpdate();

		// Forces a collection every gcFrameCount frames: with 60 at the 30 fps target, that is
		// about every two seconds. A value of 0 makes the modulo NaN, so no collection runs.
		if (Time.frameCount % gcFrameCount == 0) {
			System.GC.Collect();
		}
    }

    public static LuaTable tb(string tableName) {
        return mitevex.LuaUnity.tb(tableName);
    }

    /// <summary>
    /// Looks the id up through Lua's gd.str. A null result, or a null first value, falls back to
    /// the id as text, e.g. 1234 gives "1234".
    /// </summary>
    public static string langStr(int strId) {
        var ret = LuaUnity.callLua("gd.str", strId);
        if (ret == null || ret.Length > 0 && ret[0] == null) {
            Debug.LogWarning("strId not found: " + strId);
            return strId.ToString();
        }

        return ret[0] as string;
    }

    /// <summary>
    /// Moves the stage camera back to its local origin and sets the orthographic size to 1.
    /// </summary>
    public static void resetCamera() {
        if (stageCamera != null) {
            stageCamera.transform.localPosition = Vector3.zero;
            stageCamera.GetComponent<Camera>().orthographicSize = 1;
        }
    }

    /// <summary>
    /// A null parent means spawnParent; the prefab is read from the story/ folder.
    /// </summary>
    public static GameObject createStory(string file, GameObject parent) {
		if (parent == null) {
			parent = spawnParent;
		}

        var go = LuaUnity.instancePrefab(STORY_DIR + file, parent);

        return go;
    }

    /// <summary>
    /// Instantiates a prefab from chr/, copies the root's layer to every child, and returns its T
    /// component through utils.tryComponent. A null parent means spawnParent.
    /// </summary>
    public static T createObject<T>(string file, GameObject parent) where T: gcObject {
		if (parent == null) {
			parent = spawnParent;
		}

        var go = LuaUnity.instancePrefab(PREFAB_CHAR_DIR + file, parent);
		utils.setLayerAll(go.transform, go.layer);
        var o = utils.tryComponent<T>(go);
        return o;
    }
	
	public static gcObject createObj(int id, Vector3 pos) {
		// Prefab names pad ids to at least three digits: id 7 gives "c007", and 1234 gives
		// "c1234".
		gcObject o = createObject<gcObject>(string.Format("c{0:d3}", id), null);
      	o.id     = id;
		o.pos    = pos;
		o.objClass = OBJCLASS_OBJ;

		return o;
	}
	
	public static gcBubble createBubble(int id, Vector3 pos) {
		gcBubble o = createObject<gcBubble>(string.Format("c{0:d3}", id), null);
      	o.id     = id;
		o.pos    = pos;
		o.objClass = OBJCLASS_OBJ_BUBBLE;

		return o;
	}

    public static gcChar createChar(int id, Vector3 pos) {
        gcChar o = createObject<gcChar>(string.Format("c{0:d3}", id), null);
        o.id     = id;
        o.pos    = pos;
        o.objClass = OBJCLASS_CHAR_NPC;
		// For characters, outlook starts equal to id.
		o.outlook = id;

        return o;
    }

    /// <summary>
    /// This overload leaves position as the prefab sets it under the given parent; the Vector3
    /// overload below uses spawnParent and sets pos.
    /// </summary>
    public static gcHero createHero(int id, GameObject parent) {
        gcHero o = createObject<gcHero>(string.Format("c{0:d3}", id), parent);
        o.id     = id;
        o.objClass = OBJCLASS_CHAR_HERO;
		o.outlook = id;

        return o;
    }

    public static gcHero createHero(int id, Vector3 pos) {
        gcHero o = createObject<gcHero>(string.Format("c{0:d3}", id), null);
        o.id     = id;
        o.pos    = pos;
        o.objClass = OBJCLASS_CHAR_HERO;
		o.outlook = id;

        return o;
    }

    public static gcChar createCastle(int id, Vector3 pos, GameObject parent) {
        gcChar o = createObject<gcChar>(string.Format("c{0:d3}", id), parent);
        o.id     = id;
        o.pos    = pos;
        o.objClass = OBJCLASS_CHAR_CASTLE;
		o.outlook = id;

        return o;
    }

    /// <summary>
    /// Builds a stage under parent. The "spawn" child gets a UIPanel and the stage layer and holds
    /// the "s{id:d3}" prefab, e.g. id 3 gives "s003". The "spawnUI" child gets UIPanel, ucPanel and
    /// the UI layer. Both children are stored on the StageCtrl.
    /// </summary>
    public static StageCtrl createStage(int id, GameObject parent) {
        var spawn = mitevex.utils.tryChild(parent.transform, "spawn").gameObject;
        spawn.AddComponent<UIPanel>();
		spawn.layer = LAYER_STAGE;

        var file = string.Format("s{0:d3}", id);
        var go = LuaUnity.instancePrefab(PREFAB_STAGE_DIR + file, spawn);
        // Asserts that the stage prefab was found, naming the missing file, before the StageCtrl
        // lookup uses it.
        mitevex.utils.assert(go != null, "stage prefab " + file + ".prefab NOT FOUND!");

        var stage = mitevex.utils.initComponent<StageCtrl>(go.transform);
        stage.spawn = spawn;

        var spawnUI = mitevex.utils.tryChild(parent.transform, "spawnUI").gameObject;
        spawnUI.AddComponent<UIPanel>();
        spawnUI.AddComponent<mitevex.ucPanel>();
		spawnUI.layer = LAYER_UI;

        stage.spawnUI = spawnUI;
        return stage;
    }
	
	public static gcAttObj createAttObj(int id, GameObject parent) {
		// Attack objects use the "obj" suffix: id 5 gives "c005obj".
		return createObject<gcAttObj>(string.Format("c{0:d3}obj", id), parent);
	}
	
	public static gcAttObj createAttObj(int attObjID, gcChar c, bool isCollide = false) {
		// Parented to the owner's GameObject and then initialised with that owner.
		var attObj = createAttObj(attObjID, c.gameObject);
		attObj.init(c, isCollide);
		return attObj;
	}
	
	/// <summary>
	/// Same init as createAttObj, but on an effect object that already exists instead of a new
	/// prefab.
	/// </summary>
	public static gcAttObj tryAttObj(GameObject effObj, gcChar c, bool isCollide = false) {
        var attObj = mitevex.utils.tryComponent<gcAttObj>(effObj);
		attObj.init(c, isCollide);
		return attObj;
	}

    /// <summary>
    /// Maps an icon id to an atlas and sprite name; it returns true for every id.
    /// </summary>
    public static bool getIconInfo(int iconID, out string atlasName, out string spriteName) {

        if (iconID >= ICON_TEACH) {
            // The thousands digit selects the atlas: 32001 gives 2001/1000 = 2, so "0/at_Teach3",
            // while 30500 gives 0, so "0/at_Teach".
            int iconAtlasFix = (iconID % ICON_PLAYER) / 1000;
            if (iconAtlasFix > 0) {
                atlasName = string.Format("0/at_Teach{0}", iconAtlasFix + 1);
            }
            else {
                atlasName = "0/at_Teach";
            }
        }
        else if (iconID >= ICON_TREASURE) {
            // Ids above 21000 go to the first treasure atlas. Below that, 48 icons per atlas:
            // 20048 gives 47/48 = 0, atlas 1, and 20049 gives 48/48 = 1, atlas 2.
            if (iconID > ICON_TREASURE + 1000) {
                atlasName = "0/at_treatureIcon1";
            }
            else {
                atlasName = string.Format("0/at_treatureIcon{0}", ((iconID - ICON_TREASURE - 1) / 48) + 1);
            }
        }
        else if (iconID >= ICON_PLAYER) {
            // 49 icons per player atlas: 10049 gives 48/49 = 0, atlas 1, and 10050 gives 49/49 =
            // 1, atlas 2.
            atlasName = string.Format("0/at_playerIcon{0}", ((iconID - ICON_PLAYER - 1) / 49) + 1);
        }
        else {
            // Same thousands-digit rule as teach icons: 2500 gives "0/at_Core3", and 500 gives
            // "0/at_Core".
            int iconAtlasFix = (iconID % ICON_PLAYER) / 1000;
            if (iconAtlasFix > 0) {
                atlasName = string.Format("0/at_Core{0}", iconAtlasFix + 1);
            }
            else {
                atlasName = "0/at_Core";
            }
        }
        // The sprite name is the id padded to five digits, e.g. 500 gives "00500".
        spriteName = string.Format("{0:d5}", iconID);

        return true;
    }

    public static UIAtlas loadAtlas(string name) {
        // Prefixes atlas/, so getIconInfo's "0/at_Core" loads "atlas/0/at_Core".
        return LuaUnity.loadAtlas(ATLAS_DIR + name);
    }

    /// <summary>
    /// With bundles, textures come from "0/texture.ab" by name, and null is returned if that bundle
    /// fails to load. Without bundles, they come from "0/texture/" through LuaUnity.
    /// </summary>
    public static Texture loadTexture(string name) {
        if (inst.useAssetBundle) {
            var ab = abLoader.loadBundleLocal(AB_CORE_DIR + "texture.ab", abLoader.BUNDLE_KEEPTIME);
            if (ab != null) {
                return ab.Load(name, typeof(Texture)) as Texture;
            }
            return null;
        }

        return LuaUnity.loadTexture(TEXTURE_DIR + name);
    }

	public static GameObject playEffectUI(int eid) {
		return playEffect(eid, spawnParentUI, Vector3.zero, PLANE_EFFECT);
	}

	public static GameObject playEffectUI(int eid, Vector3 addonPos) {
		return playEffect(eid, spawnParentUI, addonPos, PLANE_EFFECT);
	}

	public static GameObject playEffectUI(int eid, GameObject parent) {
		return playEffectUI(eid, parent, Vector3.zero);
	}

	/// <summary>
	/// A null parent falls back to the spawnParent overload. Otherwise the effect draws one step
	/// above the nearest enclosing UIPanel's sortingOrder, or at PLANE_EFFECT if there is none.
	/// </summary>
	public static GameObject playEffectUI(int eid, GameObject parent, Vector3 addonPos) {
		if (parent == null) {
			return playEffect(eid, addonPos);
		}

		var panel = NGUITools.FindInParents<UIPanel>(parent);
		return playEffect(eid, parent, addonPos, panel != null ? panel.sortingOrder+1 : PLANE_EFFECT);
	}

	public static GameObject playEffect(int eid) {
		return playEffect(eid, null, Vector3.zero, PLANE_EFFECT);
	}

	public static GameObject playEffect(int eid, Vector3 addonPos) {
		return playEffect(eid, null, addonPos, PLANE_EFFECT);
	}

	/// <summary>
	/// Inside a game object, the effect draws one step above that object's plane, e.g. plane 1000
	/// gives 1001.
	/// </summary>
	public static GameObject playEffect(int eid, GameObject parent, Vector3 addonPos) {
		if (parent == null) {
			return playEffect(eid, null, addonPos, PLANE_EFFECT);
		}

		var gc = parent.GetComponent<gcObject>();

		return playEffect(eid, parent, addonPos, gc != null ? gc.plane+1 : PLANE_EFFECT);
	}

    /// <summary>
    /// Spawns "e{eid:d4}" from eff/ (eid 12 gives "e0012"); eid of 0 or below returns null with
    /// nothing spawned. Render order goes to EffectCtrl.plane when present, otherwise straight to
    /// every sprite renderer under the effect.
    /// </summary>
    public static GameObject playEffect(int eid, GameObject parent, Vector3 addonPos, int renderOrder) {
        if (eid > 0) {
            var file = string.Format("e{0:d4}", eid);
            if (parent == null) {
                parent = spawnParent;
            }
            var go = LuaUnity.instancePrefab(PREFAB_EFFECT_DIR + file, parent);
			utils.setLayerAll(go.transform, go.layer);
            // Added to the prefab's own local position, so addonPos is an offset and not an
            // absolute placement.
            go.transform.localPosition += addonPos;
            var effectBase = go.GetComponent<EffectCtrl>();
            if (effectBase != null) {
                effectBase.plane = renderOrder;
            }
            else {
                mitevex.utils.setSpriteRenderOrderAll(go.transform, renderOrder);
            }

            return go;
        }

        return null;
    }

    public static gcObject getgcObject(GameObject obj) {
        return obj.GetComponent<gcObject>();
    }

    /// <summary>
    /// Destroys at once instead of through LuaUnity.destroy, which the destroy overloads below use.
    /// </summary>
    public static void destroyEffect(GameObject effObj) {
        if (effObj != null) {
            DestroyImmediate(effObj);
        }
    }

    public static void destroy(gcObject gc) {
		if (gc != null) {
			LuaUnity.destroy(gc.gameObject);
		}
    }
    
    public static void destroy(mitevex.ucBase uc) {
        if (uc != null) {
            LuaUnity.destroy(uc.gameObject);
        }
    }

    public static void destroy(GameObject obj) {
        LuaUnity.destroy(obj);
    }

    /// <summary>
    /// Adds an empty child named gcCollider at pos with a 21 × 800 × 0 box collider; a null parent
    /// means spawnParent.
    /// </summary>
    public static gcObject createCollider(Vector3 pos, GameObject parent = null) {
        if (parent == null) {
            parent = spawnParent;
        }
        var obj = mitevex.utils.addChild(parent);
        obj.name = "gcCollider";
        var gc = obj.AddComponent<gcObject>();
        gc.pos = pos;
        gc.createBoxCollider(new Vector3(21, 800, 0));

        return gc;
    }

    #region Lua utilities
    /// <summary>
    /// Source loader handed to LuaUnity.init. The path is "lua/" plus the requested file with a
    /// .bytes asset; in bundle mode the containing bundle comes from abLoader.getBuildAsDirFile. It
    /// returns null, with a warning, when the asset is missing.
    /// </summary>
    public static byte[] LoadLuaSource(string luaFilePath) {

		TextAsset _asset = null;
		string path = LUA_DIR + luaFilePath;

		if (!LuaUnity.useAssetBundle) {
			_asset = LuaUnity.loadAsset<TextAsset>(path, ".bytes", null) as TextAsset;

		} else {

			var abFile = abLoader.getBuildAsDirFile(LUA_DIR + luaFilePath);
			_asset = LuaUnity.loadAsset<TextAsset>(path, ".bytes", abFile) as TextAsset;
		}
		
		if (_asset != null) {
            return _asset.bytes;
        }

        Debug.LogWarning("load " + luaFilePath + " failed.");
		return null;
	}

    public static System.Object[] loadLua(string luaFile) {
        return LuaUnity.loadLua(luaFile);
    }

    public static LuaFunction loadLuaFile(string luaFile) {
        return LuaUnity.loadFile(luaFile);
    }
    #endregion Lua utilities


    /// <summary>
    /// Calls fnLua once after the given time. Requests made while the GameMain object is inactive
    /// are dropped without any callback.
    /// </summary>
    public static void regTick(float time, System.Object fnLua) {
        if (inst.gameObject.activeSelf)
            inst.StartCoroutine(fnTick(time, fnLua));
    }

    public static IEnumerator fnTick(float waitTime, System.Object fnLua) {
        // WaitForSeconds uses scaled time, so gameSpeed 0 holds every pending tick until the speed
        // is raised again.
        yield return new WaitForSeconds(waitTime);
        var func = (LuaFunction)fnLua;
        func.Call();
    }

    /// <summary>
    /// Keys are scoped by profile: profile 3 and key "name" give "3/name".
    /// </summary>
    public static string prefKey(string key) {
        return string.Format("{0}/{1}", inst.profileTypeInt, key);
    }

    /// <summary>
    /// Values are decrypted after reading; if decryption gives null or empty, the raw stored string
    /// is returned as is. A missing key gives null.
    /// </summary>
    public static string prefLoad(string key) {
        key = prefKey(key);
        if (PlayerPrefs.HasKey(key)) {
            var ret = PlayerPrefs.GetString(key);
            var crypt = mitevex.utils.decrypt(ret);
            return string.IsNullOrEmpty(crypt) ? ret : crypt;
        }

        return null;
    }

    /// <summary>
    /// Null or empty values are not written, so an existing entry keeps its old value.
    /// </summary>
    public static void prefSave(string key, string value) {
        if (string.IsNullOrEmpty(value)) {
            return;
        }

        key = prefKey(key);
        PlayerPrefs.SetString(key, mitevex.utils.encrypt(value));
    }

    /// <summary>
    /// Adjusts the game speed.
    /// </summary>
    /// <value>The game speed.</value>
    public static float gameSpeed {
        get {
            return Time.timeScale;
        }

        set {
            Time.timeScale = value;
        }
    }

    /// <summary>
    /// Both character bits must be set: 0x30002 passes, and 0x10000 does not.
    /// </summary>
    public static bool isChar(gcObject gc) {
        return (gc.objClass & OBJCLASS_CHAR) == OBJCLASS_CHAR;
    }

    public static bool isNpc(gcObject gc) {
        return (gc.objClass & OBJCLASS_CHAR) == OBJCLASS_CHAR && (gc.objClass & 0xFFFF) == 1;
    }

    public static bool isHero(gcObject gc) {
        return (gc.objClass & OBJCLASS_CHAR) == OBJCLASS_CHAR && (gc.objClass & 0xFFFF) == 2;
    }

    public static bool isCastle(gcObject gc) {
        return (gc.objClass & OBJCLASS_CHAR) == OBJCLASS_CHAR && (gc.objClass & 0xFFFF) == 4;
    }

    /// <summary>
    /// Selects targets for an owner and returns one of the shared buffers (mChars or mRangeChars).
    /// The random cases centre a window of the caller's width on a randomly chosen character, and
    /// the castle cases centre it on the first castle found.
    /// </summary>
    public static BetterList<gcChar> getCharsByType(int targetType, int x1, int x2, int num, gcChar owner) {
        // The opposing side is FOE for a HOME owner and HOME for any other alignment, neutral
        // included.
        int opAlign = owner.align == ALIGN_HOME ? ALIGN_FOE : ALIGN_HOME;

        switch (targetType) {
            case TARGET_ALL: {
                    // The ±100000 range and a limit of 10000 stand in for the whole field with no
                    // practical cap.
                    return getCharsByRange(ALIGNMASK_ALL, OBJCLASSMASK_CHAR, -100000, 100000, 10000, null);
                }

            case TARGET_HOME: {
                    return getCharsByRange(owner.align, OBJCLASSMASK_CHAR, -100000, 100000, 10000, null);
                }

            case TARGET_FOE: {
                    return getCharsByRange(opAlign, OBJCLASSMASK_CHAR, -100000, 100000, 10000, null);
                }

            case TARGET_RANDOM: {
                    // search all chars
                    getCharsByRange(ALIGNMASK_ALL, OBJCLASSMASK_CHAR_NOCASTLE, -100000, 100000, 10000, null);
                    if (mChars.size > 0) {
                        // found chars
                        int idx = mitevex.utils.rand(mChars.size);
                        var assignedChar = mChars[idx];
                        // The window keeps the requested width around the chosen character: x1 =
                        // -100, x2 = 100 gives hhWidth 100, so a pick at x = 500 covers 400..600.
                        // Odd widths round down, 101 giving 50.
                        var hhWidth = (x2 - x1) / 2;
                        return calcCharsByRange(mChars, (int)assignedChar.x - hhWidth, (int)assignedChar.x + hhWidth, num, assignedChar);
                    }
                    return mChars;
                }

            case TARGET_RANDOM_HOME: {
                    getCharsByRange(owner.align, OBJCLASSMASK_CHAR_NOCASTLE, -100000, 100000, 10000, null);
                    if (mChars.size > 0) {
                        // found chars
                        int idx = mitevex.utils.rand(mChars.size);
                        var assignedChar = mChars[idx];
                        var hhWidth = (x2 - x1) / 2;
                        return calcCharsByRange(mChars, (int)assignedChar.x - hhWidth, (int)assignedChar.x + hhWidth, num, assignedChar);
                    }
                    return mChars;
                }

            case TARGET_RANDOM_FOE: {
                    getCharsByRange(opAlign, OBJCLASSMASK_CHAR_NOCASTLE, -100000, 100000, 10000, null);
                    if (mChars.size > 0) {
                        // found chars
                        int idx = mitevex.utils.rand(mChars.size);
                        var assignedChar = mChars[idx];
                        var hhWidth = (x2 - x1) / 2;
                        return calcCharsByRange(mChars, (int)assignedChar.x - hhWidth, (int)assignedChar.x + hhWidth, num, assignedChar);
                    }
                    return mChars;
                }

            case TARGET_CASTLE_HOME: {
                    // The castle search stops at the first match (num 1). The second search then
                    // clears mChars, puts that castle first and fills the rest from its side, with
                    // the castle counting toward num.
                    getCharsByRange(owner.align, OBJCLASS_CHAR_CASTLE, -100000, 100000, 1, null);
                    if (mChars.size > 0) {
                        // found sp
                        var assignedChar = mChars[0];
                        var hhWidth = (x2 - x1) / 2;
                        getCharsByRange(owner.align, OBJCLASSMASK_CHAR_NOCASTLE, (int)assignedChar.x - hhWidth, (int)assignedChar.x + hhWidth, num, assignedChar);
                    }
                    return mChars;
                }

           case TARGET_CASTLE_FOE: {
                    getCharsByRange(opAlign, OBJCLASS_CHAR_CASTLE, -100000, 100000, 1, null);
                    if (mChars.size > 0) {
                        // found sp
                        var assignedChar = mChars[0];
                        var hhWidth = (x2 - x1) / 2;
                        getCharsByRange(opAlign, OBJCLASSMASK_CHAR_NOCASTLE, (int)assignedChar.x - hhWidth, (int)assignedChar.x + hhWidth, num, assignedChar);
                    }
                    return mChars;
                }

            case TARGET_NEAREST_ENEMY: {
                    // Takes x1, x2 and num straight from the caller, so this case is a plain range
                    // search on the opposing side.
                    return getCharsByRange(opAlign, OBJCLASSMASK_CHAR, x1, x2, num);
                }
                
            default: {
                    Debug.Log("unknown targetType: " + targetType);
                    return mChars;
                }
        }
    }

    /// <summary>
    /// Scans every character under spawnParent in the owner's facing direction. Facing right
    /// (flipSigned &gt; 0) keeps the enemy with the smallest x at or past the owner; facing left
    /// keeps the largest x at or before it. Ties keep the first one met.
    /// </summary>
    public static gcChar getNearestEnemy(gcChar owner) {
        var root = spawnParent;
        if (root == null) {
            return null;
        }

        gcChar nearEnemy = null;
        if (owner.flipSigned > 0) {
            utils.iterateComponents<gcChar>(root.transform, false,
            (c, arg) => {
                if (owner.isEnemy(c) && c.x >= owner.x) {
                    if (nearEnemy == null || c.x < nearEnemy.x) {
                        nearEnemy = c;
                    }
                }
                
                return true;
            }, null);
        }
        else {
            utils.iterateComponents<gcChar>(root.transform, false,
            (c, arg) => {
                if (owner.isEnemy(c) && c.x <= owner.x) {
                    if (nearEnemy == null || c.x > nearEnemy.x) {
                        nearEnemy = c;
                    }
                }
                
                return true;
            }, null);
        }
        

        return nearEnemy;
    }

    /// <summary>
    /// Filters an existing list into mRangeChars by x inside [x1, x2], with assignedChar placed
    /// first and counting toward num. A num of 0 or less returns the cleared list.
    /// </summary>
    public static BetterList<gcChar> calcCharsByRange(BetterList<gcChar> chars, int x1, int x2, int num, gcChar assignedChar = null) {
        mRangeChars.Clear();

        if (num <= 0) {
            return mRangeChars;
        }
        
        if (assignedChar != null) {
            mRangeChars.Add(assignedChar);
        }

        for (int i=0; i < chars.size; i++) {
            var c = chars[i];
            if (c == assignedChar) {
                continue;
            }

            if (c.x >= x1 && c.x <= x2) {
                mRangeChars.Add(c);
                if (num > 0 && mRangeChars.size >= num) {
                    break;
                }
            }
        }

        return mRangeChars;
    }

    /// <summary>
    /// Gets the chars by range.
    /// </summary>
    /// <returns>The chars by range.</returns>
    /// <param name="alignMask">align 陣營 mask: ALIGN_HOME | ALIGN_FOE.</param>
    /// <param name="objClassMask">OBJClass: OBJCLASS_CHAR | OBJCLASS_CHAR_NPC | OBJCLASS_CHAR_HERO | OBJCLASS_CHAR_CASTLE.</param>
    /// <param name="x1">From x1.</param>
    /// <param name="x2">To x2.</param>
    /// <param name="num">取至幾個, 0 及 負數則不取</param>
    public static BetterList<gcChar> getCharsByRange(int alignMask, int objClassMask, int x1, int x2, int num, gcChar assignedChar = null) {
        // Walks every gcChar under spawnParent and collects those matching alignment, class mask
        // and x range into mChars, in walk order. assignedChar goes in first and counts toward
        // num.
        mChars.Clear();

        if (num <= 0) {
            return mChars;
        }

        if (assignedChar != null) {
            mChars.Add(assignedChar);
        }

        var root = spawnParent;
        if (root != null) {
            utils.iterateComponents<gcChar>(root.transform, false,
            (c, arg) => {
                utils.assert(c != null, "getCharsByRange target is null!");
                // Alignment matches through a bitwise AND, so ALIGN_NEUTRAL (0) never matches any
                // mask, while ALIGNMASK_ALL matches both HOME and FOE.
                if (c != assignedChar
                && (c.align & alignMask) != 0 
                && c.isClassMask(objClassMask)
                && x1 <= c.x && c.x <= x2
                ) {
                    mChars.Add(c);
                    // The callback returns false once num is reached; every other path returns
                    // true to keep walking.
                    if (num > 0 && mChars.size >= num)
                        return false;
                }

                return true;
            }, null);
        }

        return mChars;
    }

    /// <summary>
    /// Counts matching characters under spawnParent without building a list. A positive findFlag
    /// counts only characters with skill above 0 when it carries FINDTARGET_SPHERO; a positive flag
    /// without that bit counts nothing.
    /// </summary>
    public static int getCharNum(int alignMask, int objClassMask, int findFlag = 0) {
        int cnt = 0;

        var root = spawnParent;
        if (root != null) {
            utils.iterateComponents<gcChar>(root.transform, false,
            (c, arg) => {
                if ((c.align & alignMask) != 0
                && c.isClassMask(objClassMask)) {
                    if (findFlag > 0) {
                        if ((findFlag & FINDTARGET_SPHERO) != 0 && c.skill > 0) {
                            ++cnt;
                        }
                    }
                    else {
                        ++cnt;
                    }
                }

                return true;
            }, null);
        }

        return cnt;
    }

    /// <summary>
    /// Hp bars get their own panel at PLANE_HPBAR, offset from the parent by ox and oy.
    /// </summary>
    public static ucBar createUI_HpBar(GameObject parent, float ox = 0, float oy = 0) {
        var barUI = LuaWin.createUIWithPanel<ucBar>("uuBar_hp", parent, PLANE_HPBAR);
        barUI.x = ox;
        barUI.y = oy;

        return barUI;
    }

    public static ucLabel createUI_Bubble(GameObject parent, string msg, float ox = 0, float oy = 0) {
        var labelUI = LuaWin.createUIWithPanel<ucLabel>("uuLabel_bubble", parent, PLANE_BUBBLE);
        labelUI.text = msg;
        labelUI.x = ox;
        labelUI.y = oy;

        return labelUI;
    }

    /// <summary>
    /// Reuses or creates the "arrowPanel" UIPanel under parent and puts both its depth and
    /// sortingOrder at PLANE_ARROW before adding a ucPanel.
    /// </summary>
    public static ucPanel createUI_Arrow(GameObject parent) {
        var spawnUI = utils.tryChild<UIPanel>(parent.transform, "arrowPanel");

        spawnUI.depth = spawnUI.sortingOrder = PLANE_ARROW;
        var ucPanel = spawnUI.gameObject.AddComponent<ucPanel>();
        return ucPanel;
    }

    /// <summary>
    /// Cached gcObject on the stage camera; it needs stageCamera to be set, so it is read only
    /// after Start.
    /// </summary>
    public static gcObject gcStageCamera {
        get {
            if (mgcStageCamera == null) {
                mgcStageCamera = mitevex.utils.tryComponent<gcObject>(stageCamera.gameObject);
            }
            return mgcStageCamera;
        }
    }

    /// <summary>
    /// Uses Unity's overloaded equality, which also reports destroyed objects as null, for callers
    /// such as Lua that cannot make that check themselves.
    /// </summary>
    public static bool isNull(UnityEngine.Object obj) {
        return obj == null;
    }

    public static void pause() {
    }

    #region Facebook
    /// <summary>
    /// Called by the Facebook SDK when its UI covers the game: it freezes time while hidden and
    /// resets speed to 1 when shown, overriding any speed set before.
    /// </summary>
    private static void fbOnHideUnity(bool isUnityShown)
    {
        Debug.LogWarning("OnHideUnity: " + isUnityShown);
        if (isUnityShown)
            gameSpeed = 1f;
        else
            gameSpeed = 0f;
    }
    #endregion

    #region Audio
    public static AudioSource playSound(string name, Vector3 pos, GameObject parent = null, AudioManager.FLAG flag = AudioManager.FLAG.DEFAULT, string ext = ".ogg") {
        var file = SOUND_DIR + name;
        return audioMag.playSound(file, pos, parent, flag, ext);
    }

    public static AudioSource playSound(int soundID) {
		return playSound(soundID, Vector3.zero, null, AudioManager.FLAG.DEFAULT);
	}

	/// <summary>
	/// Ids above 0 become four-digit names (5 gives "0005"); 0 or below plays nothing and returns
	/// null.
	/// </summary>
	public static AudioSource playSound(int soundID, Vector3 pos, GameObject parent = null, AudioManager.FLAG flag = AudioManager.FLAG.DEFAULT, string ext = ".ogg") {
		if (soundID > 0) {
			return playSound(string.Format("{0:d4}", soundID), pos, parent, flag, ext);
		}
		return null;
	}

    public static AudioSource playVoice(string name, GameObject parent = null) {
        var file = VOICE_DIR + name;
        return audioMag.playSound(file, Vector3.zero, parent, AudioManager.FLAG.DEFAULT, ".ogg");
    }

    public static void playMusic(string name) {
        var file = MUSIC_DIR + name;
        audioMag.playMusic(file);
    }

    /// <summary>
    /// NGUI's volume follows the new value only while sound is enabled, so it stays at 0 when sound
    /// is off.
    /// </summary>
    public static float soundVolume {
        get {
            return audioMag.soundVolume;
        }

        set {
            audioMag.soundVolume = value;
            if (audioMag.enableSound) {
                NGUITools.soundVolume = value;
            }
        }
    }

    /// <summary>
    /// Turning sound on copies the stored volume into NGUI, and turning it off sets NGUI's volume
    /// to 0 without touching the stored value.
    /// </summary>
    public static bool enableSound {
        get {
            return audioMag.enableSound;
        }

        set {
            audioMag.enableSound = value;
            if (value) {
                NGUITools.soundVolume = audioMag.soundVolume;
            }
            else {
                NGUITools.soundVolume = 0f;
            }
        }
    }

    public static bool enableMusic {
        get {
            return audioMag.enableMusic;
        }

        set {
            audioMag.enableMusic = value;
        }
    }

    public static float musicVolume {
        get {
            return audioMag.musicVolume;
        }

        set {
            audioMag.musicVolume = value;
        }
    }
    #endregion

    /// <summary>
    /// Only Error and Exception entries are reported, with the stack trace appended after a
    /// "Traceback:" line.
    /// </summary>
    public static void OnLog( string logString, string stackTrace, LogType type ) {
        if (type == LogType.Error || type == LogType.Exception) {
            errorReport(logString + "\nTraceback:\n" + stackTrace);
        }
    }

    /// <summary>
    /// Posts a client error to the game server. Nothing is sent before svrGame exists, or within 60
    /// utils.tick units of the previous report. The message carries profile, version, account and
    /// play level read from the Lua tables ll.account and ll.play.
    /// </summary>
    public static void errorReport(string msg) {
		if (svrGame == null || gLastErrorReport != 0 && utils.tick - gLastErrorReport < 1*60*1.0f) {
			return;
		}
		gLastErrorReport = utils.tick;

        Hashtable ht = new Hashtable();
        ht["a"] = "ErrorReport";
        ht["m"] = "clientError";

        var account = GameMain.tb("ll.account");
        var play = GameMain.tb("ll.play");
        // Shows "n/a" when the play table or its lv entry is missing.
        string playLv = play != null && play["lv"] != null ? (string)play["lv"] : "n/a";
        if (account != null) {
            ht["msg"] = string.Format("profile:{0}, version:{1}.{2}, devID:{3}, accID:{4}, playLv:{5}\n{6}\n", inst.profileTypeInt, profile["version"], profile["abVersion"],
                account["devID"], account["id"], playLv, msg);
        }
        else {
            ht["msg"] = string.Format("profile:{0}, version:{1}.{2}, unknown account, playLv:{3}\n{4}\n", inst.profileTypeInt, profile["version"], profile["abVersion"],
                playLv, msg);
        }

		svrGame.post(ht);
    }

    public static float animationTime(GameObject go) {
        return LuaUnity.animationTime(go);
    }

    /// <summary>
    /// Fetches UnityPlayer.currentActivity through JNI on first use and caches it.
    /// </summary>
    public static AndroidJavaObject curActivity {
        get {
            if (mCurActivity == null) {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                    mCurActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                }
            }
            return mCurActivity;
        }
    }

    /// <summary>
    /// Calls a Java method on the current activity with this object's name, the reply method
    /// "onJavaCall" and args. The Java side returns a sequence number, and a positive one registers
    /// cb for the reply. Off Android, this only warns, and cb is never called.
    /// </summary>
    public static void javaCallcs(string javaFuncName, javaCallDelegate cb, params string [] args) {
        if (Application.platform != RuntimePlatform.Android) {
            Debug.LogWarning("javaCall only run in Android: " + javaFuncName);
            return;
        }

        mLastActivityCallback = cb;
        int retSeq = curActivity.Call<int>(javaFuncName, inst.gameObject.name, "onJavaCall", args);
        if (retSeq > 0) {
            mActivityCallbacks[retSeq] = cb;

        }
    }

    /// <summary>
    /// Lua version of javaCallcs: the Lua table becomes a string array, and fnLua gets (error,
    /// result) through onJavaCall.
    /// </summary>
    public static void javaCall(string javaFuncName, System.Object fnLua, LuaTable tb) {
        if (Application.platform != RuntimePlatform.Android) {
            Debug.LogWarning("javaCall only run in Android: " + javaFuncName);
            return;
        }

        mLastActivityCallback = fnLua;
        string [] args = null;
        if (tb != null) {
            args = LuaUnity.tb2array<string>(tb);
        }
        int retSeq = curActivity.Call<int>(javaFuncName, inst.gameObject.name, "onJavaCall", args);
        if (retSeq > 0) {
            mActivityCallbacks[retSeq] = fnLua;

        }
    }

    /// <summary>
    /// Handles replies shaped "seq#error#result". "5##ok" calls callback 5 with a null error and
    /// "ok". Seq 0 uses the most recent callback. Fields after the third are ignored, so "0#E#a#b"
    /// gives a result of "a". Registered callbacks are looked up without being removed.
    /// </summary>
    public void onJavaCall(string result) {
        string[] sAry = result.Split('#');
        if (sAry.Length >= 3) {
            int callSeq = -1;
            System.Object fnCb = null;
            string error = sAry[1].Equals("") ? null : sAry[1];
            string r = sAry[2];

            if (!int.TryParse(sAry[0], out callSeq)) {
                Debug.LogError("parse onJavaCall seq failed, result: " + result);
            }
            else if (callSeq == 0) {
                fnCb = mLastActivityCallback;
            }
            else if (!mActivityCallbacks.TryGetValue(callSeq, out fnCb)) {
                Debug.LogError("parse onJavaCall seq not found, result: " + result);
            }

            if (fnCb != null) {
                // Dispatch checks the exact runtime type, so only LuaFunction and javaCallDelegate
                // instances are called.
                if (fnCb.GetType() == typeof(LuaFunction)) {
                    var fn = (LuaFunction)fnCb;
                    Debug.Log("call lua login cb: error:" + error + ", r: " + r);
                    fn.Call(error, r);

                }
                else if (fnCb.GetType() == typeof(javaCallDelegate)) {
                    var fn = (javaCallDelegate)fnCb;
                    fn.Invoke(error, r);
                }
                else {
                    Debug.LogError("unknown callback func type: " + fnCb);
                }
            } else {
                Debug.LogError("parse onJavaCall - cb is null");
            }
        } else {
            Debug.LogError("parse onJavaCall result something error: " + result);
        }

    }

    /// <summary>
    /// Only 1 and 2 are accepted (APPEVT_PAUSE, APPEVT_BACK_BUTTON); registering again replaces the
    /// earlier handler, and null clears it.
    /// </summary>
    public static void regAppEvent(int appEvt, System.Object luaFunc) {
        if (appEvt <= 0 || appEvt >= APPEVT_NUM) {
            Debug.LogError("Invalid regAppEvent: " + appEvt);
            return;
        }
        appEventLuaFuncs[appEvt] = luaFunc;
	}

    /// <summary>
    /// The stored handler is cast to LuaFunction, so it must be a Lua function; an empty slot does
    /// nothing.
    /// </summary>
    protected static void onAppEvent(int appEvt, params System.Object[] args) {
        if (appEventLuaFuncs[appEvt] != null) {
            var fn = (LuaFunction)appEventLuaFuncs[appEvt];
            fn.Call(args);
        }
	}

    /// <summary>
    /// Checked each frame from Update; releasing Escape, which is also the Android back key, raises
    /// APPEVT_BACK_BUTTON.
    /// </summary>
    private void appEventUpdate() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
			Debug.Log("onKey Escape!!!");
            onAppEvent(APPEVT_BACK_BUTTON);
        }
    }

    /// <summary>
    /// Passes the pause state to Lua. On resume it logs the Facebook activate-app event, but only
    /// after the SDK has initialised.
    /// </summary>
    private void OnApplicationPause(bool pause) {
        onAppEvent(APPEVT_PAUSE, pause);

        if (!pause) {
            if (FB.IsInitialized) {
                FB.AppEvents.LogEvent ("fb_mobile_activate_app", 1f);
            }
        }
    }

    public static mitevex.webview mWeb;
    /// <summary>
    /// Creates the webview on the GameMain object on first use and caches it.
    /// </summary>
    public static mitevex.webview web {
        get {
            if (mWeb == null) {
                mWeb = webview.create(inst.gameObject);
            }
            return mWeb;
        }
    }

    /// <summary>
    /// Frame interval between forced garbage collections in Update.
    /// </summary>
    public float gcFrameCount = 60;

    /// <summary>
    /// Switches Lua error handling between LuaState's stack-reporting handler and 0 for no handler.
    /// </summary>
    public static void luaErrorStack(bool showCallStatck = true) {
        if (showCallStatck) {
            LuaFunction.gErrFunc = LuaState.gErrFunc;
        }
        else {
            LuaFunction.gErrFunc = 0;
        }
    }
}
