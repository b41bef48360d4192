// The test scenes and small scene scripts, each on a GameObject as its scene holds it, run frame by frame; methods the
// editor or a developer calls (context menu, switched-in tests) are called as they would be.
using System.IO;
using System.Linq;
using LuaInterface;
using mitevex;
using UnityEngine;
using Xunit;

public class SceneTests : GameTest
{
    /// <summary>
    /// Builds a new named GameObject, optionally parents it, and attaches T. It returns the
    /// component so a test can call the scene script's own methods on it. Nothing runs on it until
    /// the frames the test drives.
    /// </summary>
    static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Invokes a parameterless instance method by name, public or not, as the editor's context menu
    /// would. GetMethod returns null for an unknown name, so a mistyped name ends in a
    /// NullReferenceException. An exception inside the method arrives wrapped in a
    /// TargetInvocationException.
    /// </summary>
    static void Call(object o, string method)
    {
        o.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
            | System.Reflection.BindingFlags.Public).Invoke(o, null);
    }

    [Fact]
    public void TestCompressRoundTripsEncodingLzmaAndLzf()
    {
        // The 5000 bytes follow i*i mod 251, so the font is varied data rather than one repeated
        // byte. For example, i=16 gives 256 % 251 = 5.
        Write("0rg/02font/font1_24.ttf", Enumerable.Range(0, 5000).Select(i => (byte)(i * i % 251)).ToArray());
        var readme = Write("readme.txt", "read me, read me, read me again");
        var tc = Add<testCompress>("compress");
        // One frame runs the component's start-up round trip, which must log COMPLETED. The whole
        // log is the failure message, so a failed run shows what was logged.
        Host.Frame();
        Assert.True(Logged("Log: COMPLETED."), string.Join("\n", log));
        // The four context-menu tests run one after another. After them, the string tests have
        // logged s2: abcde12345 twice in all, and exactly two lines start with COMPLETED, the
        // start-up one included.
        foreach (var m in new[] { "testCompressString", "testCompressFile", "testClzfString", "testClzfFile" }) Call(tc, m);
        Assert.Equal(2, log.Count(l => l == "Log: s2: abcde12345"));
        Assert.Equal(2, log.Count(l => l.StartsWith("Log: COMPLETED.")));
        // The file round trip leaves readme.txt.unc.txt beside the source, and its text must equal
        // the original's.
        Assert.Equal(File.ReadAllText(readme), File.ReadAllText(readme + ".unc.txt"));
    }

    [Fact]
    public void ValidateAllABFilesFlagsFilesNotReadableUnderTheKey()
    {
        var bytes = utils.str2bytes("bundle bytes");
        // initKey sets one global key, so order matters. This bundle is packed under OTHER_KEY,
        // and the key is switched back before the good bundle is packed.
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes("OTHER_KEY"));
        var other = Write("2ab/0/other.ab", utils.compress(bytes));
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes("YOUR_AB_KEY"));
        Write("2ab/0/good.ab", utils.compress(bytes));
        // Raw text placed in another subfolder shows that validation walks more than one directory
        // under 2ab.
        var bad = Write("2ab/lua/bad.ab", "not lzma");
        Call(Add<testCompress>("compress"), "validateAllABFiles");
        // Warnings have the form "Warning: FILE[...]...: path". The search for ": " starts at
        // index 9, the length of "Warning: ", so it finds the separator before the path rather
        // than the one in the prefix.
        var flagged = log.Where(l => l.StartsWith("Warning: FILE[")).Select(l => l.Substring(l.IndexOf(": ", 9) + 2));
        // Only the raw file and the bundle packed under the other key are flagged, in any order.
        // The bundle packed under the current key passes.
        Assert.Equal(new[] { bad, other }.OrderBy(p => p), flagged.OrderBy(p => p));
    }

    [Fact]
    public void TestSoundPlaysTheRepeatedLoopSoundOnceAndServesEffects()
    {
        // sPlaySoundFunc is static and the scene replaces it, so it is saved and put back in
        // finally to keep other tests on the original delegate.
        var play = EffectCtrl.sPlaySoundFunc;
        try {
            // An empty resource at audio/sound/0003.ogg is enough for sound id 3 to resolve below.
            Resource("audio/sound/0003.ogg", "");
            var ts = Add<testSound>("sound");
            Host.Frame();
            // The AudioSource on the scene object itself is excluded. Exactly one child source
            // must exist, playing and looping at local position (100,100,0).
            var tmp = ts.GetComponentsInChildren<AudioSource>().Where(a => a.gameObject != ts.gameObject).ToList();
            Assert.Single(tmp);
            Assert.True(tmp[0].isPlaying && tmp[0].loop);
            Assert.Equal(new Vector3(100, 100, 0), tmp[0].transform.localPosition);
            var fx = new GameObject("fx");
            // When a target object is given, the returned source sits on that object. Id 0 has no
            // resource and yields null.
            Assert.Same(fx, EffectCtrl.sPlaySoundFunc(3, Vector3.zero, fx).gameObject);
            Assert.Null(EffectCtrl.sPlaySoundFunc(0, Vector3.zero));
        } finally {
            EffectCtrl.sPlaySoundFunc = play;
        }
    }

    [Fact]
    public void TestLuaRunsTestLuaFromTheLuaFolder()
    {
        // LoadLua is a static hook, saved and restored so later tests keep the loader they expect.
        var load = LuaStatic.LoadLua;
        try {
            // test.lua requires lib, so the loader must find a second file in the same 0rg/Lua
            // folder. lib.add(2, 3) prints 5.
            Write("0rg/Lua/test.lua", "require 'lib'\nprint('test.lua: ' .. lib.add(2, 3))");
            Write("0rg/Lua/lib.lua", "lib = { add = function(a, b) return a + b end }");
            var t = Add<testLua>("lua");
            Host.Frame();
            // Destroy takes effect at the end of a frame, so another Frame is needed before the
            // deinit line appears. The log must hold exactly these three lines, in order.
            Object.Destroy(t.gameObject);
            Host.Frame();
            Assert.Equal(new[] { "Log: testLua Awake()", "Log: test.lua: 5", "Log: testLua.deinit();" }, log);
        } finally {
            LuaStatic.LoadLua = load;
        }
    }

    [Fact]
    public void TestMiniJsonListsTheVipLevelsOfVipJson()
    {
        Write("vip.json", "{ \"1\": { \"name\": \"VIP1\", \"diamond\": 100 }, \"2\": { \"name\": \"VIP2\", \"diamond\": 2.5 } }");
        Call(Add<testMiniJson>("json"), "Test");
        // The first log line is skipped. The two levels are then printed with their diamond values
        // as parsed: 100 as a whole number and 2.5 with its fraction.
        Assert.Equal(new[] { "Log: VIP1 : 100", "Log: VIP2 : 2.5" }, log.Skip(1));
    }

    [Fact]
    public void TestABStartsTheLoaderAndInstancesABundleUnderTheUI()
    {
        var gmObj = new GameObject("_gamemain");
        // The object starts inactive so profileAsset can be set before GameMain's Awake runs on
        // activation. enabled=false keeps its updates from running afterwards.
        gmObj.SetActive(false);
        var gm = gmObj.AddComponent<GameMain>();
        gm.profileAsset = new TextAsset(Profile("http://127.0.0.1:9/"));
        gm.enabled = false;
        gmObj.SetActive(true);
        var ui = new GameObject("UI");
        ui.transform.parent = Add<UIRoot>("UIRoot").transform;
        // Layer 5 is given to the UI parent, and the instanced bundle must end up on the same
        // layer.
        ui.layer = 5;
        var ab = Add<testAB>("ab");
        Host.Frame();
        // Outside the editor, testAB logs this error on start. The text is matched exactly as it
        // is logged.
        Assert.True(Logged("Error: can't run without UNITY EIDOTR!"));

        // The bundle holds one prefab: a root UISprite and a child lbl whose UILabel reads hi. It
        // is written under save/2ab so that instaceAbFile finds it by the relative path
        // ui/panel.ab.
        Write("save/2ab/ui/panel.ab", Bundle(("panel.prefab", ": UISprite\nlbl: UILabel text=hi")));
        var go = testAB.instaceAbFile("ui/panel.ab");
        Assert.Same(ui.transform, go.transform.parent);
        // The instance takes the prefab name without .prefab, is parented under UI on layer 5, and
        // keeps the label text.
        Assert.Equal(("panel", 5, "hi"), (go.name, go.layer, go.transform.Find("lbl").GetComponent<UILabel>().text));
        Assert.Null(testAB.instaceAbFile("ui/none.ab"));
        Assert.True(Logged("Error: instance FAILED!"));
        // Destroying the scene object logs the loader's deinit after the next frame.
        Object.Destroy(ab.gameObject);
        Host.Frame();
        Assert.True(Logged("abLoader.deinit();"));
    }

    [Fact]
    public void TestJarButtonAsksTheActivityAndGetsItsAnswer()
    {
        // Android selects testJar's device branch. The mouse y counts from the screen bottom, so
        // Screen.height - 100 puts the press 100 pixels below the top.
        Application.platform = RuntimePlatform.Android;
        Add<testJar>("jar");
        Input.mousePosition = new Vector3(100, Screen.height - 100, 0);
        Input.PressKey(KeyCode.Mouse0);
        // A fifth of a second of frames lets the button see the press. The auth start must be
        // logged exactly once, and the answer line is matched exactly.
        Host.Run(0.2f);
        Assert.Single(log, "Warning: startGalleTecAuthClient");
        Assert.Contains("Warning: [0]on9sAuthClient: 1##nsNewActivity_AuthClient:", log);
    }

    [Fact]
    public void DupObjLaysCopiesOfTheTargetOutInRowsAndColumns()
    {
        var root = new GameObject("root");
        var target = new GameObject("target");
        target.AddComponent<UISprite>();
        target.transform.localPosition = new Vector3(10, 20, 0);
        var holder = new GameObject("dup");
        // The holder stays inactive until the fields are set, so dupObj builds its copies only
        // when SetActive(true) runs. With 2 rows and 3 columns, that makes 6 children of root.
        holder.SetActive(false);
        var dup = holder.AddComponent<dupObj>();
        (dup.root, dup.target, dup.rowNum, dup.colNum) = (root, target, 2, 3);
        holder.SetActive(true);
        Assert.Equal(6, root.transform.childCount);
        var last = root.transform.GetChild(5);
        // Child 5 is row 1, column 2. Its position is the -640,-360 origin plus the target's 10,20
        // plus 2×100 in x and 1×150 in y.
        Assert.Equal(new Vector3(-640 + 10 + 200, -360 + 20 + 150, 0), last.localPosition);
        var copy = last.GetChild(0);
        // Each child holds a copy of the target at its own origin, on the UI layer, with the
        // UISprite kept.
        Assert.Equal((Vector3.zero, LayerMask.NameToLayer("UI")), (copy.localPosition, copy.gameObject.layer));
        Assert.NotNull(copy.GetComponent<UISprite>());
    }

    [Fact]
    public void MoveThrowRisesFallsAndStopsBelowItsStart()
    {
        var t = Add<moveThrow>("stone").transform;
        // Starting at y=50, the stone is at 74–75.01 after 0.5 s and at 45–49.9 after 1.1 s, which
        // is below its start. Another second leaves it unchanged, and x stays 5 throughout.
        t.localPosition = new Vector3(5, 50, 0);
        Host.Run(0.5f);
        Assert.InRange(t.localPosition.y, 74, 75.01f);
        Host.Run(0.6f);
        var end = t.localPosition;
        Assert.InRange(end.y, 45, 49.9f);
        Host.Run(1);
        Assert.Equal(end, t.localPosition);
        Assert.Equal(5, end.x);
    }

    [Fact]
    public void SetAnimPlaysTheChosenActionOnItsOwnOrTheCharsAnimator()
    {
        var own = Add<SetAnim>("anim");
        own.gameObject.AddComponent<Animator>();
        var ch = Add<gcObject>("char");
        var chAnim = ch.gameObject.AddComponent<Animator>();
        var other = Add<SetAnim>("anim2");
        // own uses the Animator on its own object, while other is pointed at the Animator of the
        // gcObject through charObj.
        other.charObj = ch;
        Host.Frame();
        // Before act is set, the state hash is 0. Setting act plays the state "Base
        // Layer.<action>" by the following frame.
        Assert.Equal(0, own.Anim.GetCurrentAnimatorStateInfo(0).nameHash);
        own.act = SetAnim.Action.run;
        other.act = SetAnim.Action.cast;
        Host.Frame();
        Assert.Equal(Animator.StringToHash("Base Layer.run"), own.Anim.GetCurrentAnimatorStateInfo(0).nameHash);
        Assert.Same(chAnim, other.Anim);
        Assert.Equal(Animator.StringToHash("Base Layer.cast"), chAnim.GetCurrentAnimatorStateInfo(0).nameHash);
    }

    [Fact]
    public void PicShowsTheStreamedPicture()
    {
        // A 64×32 PNG under Resources in utils.streamPath becomes the UITexture's mainTexture
        // after one frame.
        Write("Resources/" + utils.streamPath + "/mm.png", Png(64, 32));
        var tex = Add<UITexture>("pic");
        tex.gameObject.AddComponent<pic>();
        Host.Frame();
        Assert.Equal((64, 32), (tex.mainTexture.width, tex.mainTexture.height));
    }
}
