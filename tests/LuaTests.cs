// The Lua bridge as Lua scripts use it: LuaUnity (loading, calling, tables, assets, destroying), LuaWin windows and
// UI helpers, and GameMain's Lua-facing calls (ticks, app events, Java calls, strings, error stacks).
using System.Linq;
using LuaInterface;
using mitevex;
using UnityEngine;
using Xunit;

public class LuaTests : GameTest
{
    /// <summary>
    /// A Lua prelude binding short names to CLR types with luanet.import_type; it is put before
    /// every game script in this class.
    /// </summary>
    const string Imports = "LU = luanet.import_type('mitevex.LuaUnity')\nLW = luanet.import_type('mitevex.LuaWin')\n"
        + "GM = luanet.import_type('GameMain')\nV3 = luanet.import_type('UnityEngine.Vector3')\n";

    /// <summary>
    /// Reads a Lua global; Lua numbers come back as double.
    /// </summary>
    static object G(string name) { return LuaUnity.l[name]; }

    [Fact]
    public void LuaUnityLoadsCallsAndReadsTables()
    {
        // Each run of m.lua adds one to mods and returns 5.
        Lua("m.lua", "mods = (mods or 0) + 1\nreturn 5");
        Lua("buf.lua", "bufRan = true\nreturn 'buf'");
        Lua("bad.lua", "function (");
        StartGame(Imports + @"
cfg = { on = true, sub = { n = 3 } }
function add(a, b) return a + b end
function gameInit()
    loaded = LU.loadLua('m.lua')[0]
    local f = LU.loadFile('m.lua')
    beforeCall = mods
    f()
    LU.doString('ds = 1 + 1')
    LU.loadBuffer(GM.LoadLuaSource('bad.lua'), 'bad')
    LU.loadBuffer(GM.LoadLuaSource('buf.lua'), 'buf')
    sum = LU.callLua('add', 2, 3)[0]
    sameTb = LU.tb('cfg.sub') == cfg.sub and LU.table('cfg') == cfg
    on = LU.boolean('cfg.on')
end");
        // loadLua runs the file at once and returns its results, while loadFile only compiles it:
        // mods is 1 before f() and 2 after.
        Assert.Equal(5.0, G("loaded"));
        Assert.Equal(1.0, G("beforeCall"));
        Assert.Equal(2.0, G("mods"));
        Assert.Equal(2.0, G("ds"));
        // The syntax error in bad.lua does not stop gameInit, because later lines still ran.
        Assert.Equal(true, G("bufRan"));
        Assert.Equal(5.0, G("sum"));
        // LU.tb and LU.table resolve a dotted path to the same Lua table the script holds.
        Assert.Equal(true, G("sameTb"));
        Assert.Equal(true, G("on"));
        Assert.Equal(3.0, LuaUnity.tb("cfg.sub")["n"]);
    }

    [Fact]
    public void LuaUnityInstancesLoadsAndDestroys()
    {
        Prefab("p/box", ": UISprite\nkid: UILabel\nkid2: UILabel\n");
        Prefab("p/fly", ": Animation clip=fly:0.6\n");
        Prefab("atlas/a", ": UIAtlas sprites=btn:32x20\n");
        Resource("tex/t.png", "x");
        Resource("snd/s.ogg", "x");
        StartGame(Imports + @"
function gameInit()
    root = GM.uiRoot
    a = LU.instancePrefab('p/box', root, 1, 2, 3)
    b = LU.instancePrefab('p/box', root, V3(4, 5, 6))
    c = LU.instance(a, 'c', b, 7, 8, 9)
    flyTime = LU.animationTime(LU.instancePrefab('p/fly', root))
    atlas = LU.loadAtlas('atlas/a')
    tex = LU.loadTexture('tex/t')
    clip = LU.loadAudioClip('snd/s')
end");
        var a = (GameObject)G("a");
        var b = (GameObject)G("b");
        var c = (GameObject)G("c");
        var root = GameObject.Find("UIRoot");
        Assert.Equal("box", a.name);
        Assert.Same(root.transform, a.transform.parent);
        // A position given as three numbers or as a Vector3 becomes the local position; the
        // instance gets scale one and the parent's layer.
        Assert.Equal(new Vector3(1, 2, 3), a.transform.localPosition);
        Assert.Equal(new Vector3(4, 5, 6), b.transform.localPosition);
        Assert.Equal(Vector3.one, a.transform.localScale);
        Assert.Equal(root.layer, a.layer);
        // LU.instance copies a under the new name c, parented to b at the given position.
        Assert.Equal("c", c.name);
        Assert.Same(b.transform, c.transform.parent);
        Assert.Equal(new Vector3(7, 8, 9), c.transform.localPosition);
        // animationTime returns the length of the prefab's animation clip, 0.6 here.
        Assert.Equal(0.6f, (float)(double)G("flyTime"), 3);
        Assert.NotNull(((UIAtlas)G("atlas")).GetSprite("btn"));
        Assert.IsAssignableFrom<Texture>(G("tex"));
        Assert.IsType<AudioClip>(G("clip"));

        // b holds kid, kid2 and the copy c, three children; the deferred destroys leave them until
        // the next frame, while the immediate ones act at once.
        LuaUnity.doString("LU.destroyAllChildsImmediate(a) LU.destroyAllChilds(b) LU.destroy(c) LU.destroyImmediate(root.transform:Find('fly').gameObject)");
        Assert.Equal(0, a.transform.childCount);
        Assert.Equal(3, b.transform.childCount);
        Assert.Null(root.transform.Find("fly"));
        Host.Frame();
        Assert.Equal(0, b.transform.childCount);
        Assert.True(c == null);
    }

    [Fact]
    public void LuaWinCreatesAWindowThatRunsItsScript()
    {
        Prefab("wnd/lwBag", ": UIPanel, mitevex.ucWnd\n_btnOk: UISprite, mitevex.ucSprite\n_icon: UISprite\n_icon/_deep: UILabel, mitevex.ucLabel\n");
        Lua("wnd/lwBag.lua", @"
lwBag = {}
function lwBag.onCreate(wnd) created = wnd okArg = wnd:arg('_btnOk') iconArg = wnd:arg('_icon') deep = wnd:finduc('_deep') wnd.enableUpdate = true end
function lwBag.onUpdate(wnd, dt) updates = (updates or 0) + 1 if updates == 2 then wnd.enableUpdate = false end end
function lwBag.onDestroy(wnd) destroyed = wnd end");
        // The callback gets the window after the lwBag script table exists, and before onCreate,
        // which has not run yet when G("created") is checked later.
        StartGame(Imports + "function gameInit() wnd = LW.create('lwBag', function(w) fnArg = w scriptFirst = lwBag ~= nil end) end");
        var wnd = (ucWnd)G("wnd");
        Assert.Equal("lwBag", wnd.name);
        Assert.Same(LuaWin.UIRoot, wnd.transform.parent);
        Assert.Same(wnd, G("fnArg"));
        Assert.Equal(true, G("scriptFirst"));
        Host.Run(0.5f);
        Assert.Same(wnd, G("created"));
        // arg returns the uc component when the child has one and the GameObject otherwise; finduc
        // also finds a nested child.
        Assert.Same(wnd.transform.Find("_btnOk").GetComponent<ucSprite>(), G("okArg"));
        Assert.Same(wnd.transform.Find("_icon").gameObject, G("iconArg"));
        Assert.Same(wnd.transform.Find("_icon/_deep").GetComponent<ucLabel>(), G("deep"));
        // onUpdate runs while enableUpdate is true, so turning it off on the second call stops the
        // count at 2.
        Assert.Equal(2.0, G("updates"));
        // GM.destroy triggers the window's onDestroy by the next frame.
        LuaUnity.doString("GM.destroy(wnd)");
        Host.Frame();
        Assert.Same(wnd, G("destroyed"));
    }

    [Fact]
    public void LuaWinWindowRules()
    {
        Prefab("wnd/lwDup", ": UIPanel, mitevex.ucWnd\n_x: UISprite\nbox: UISprite\nbox/_x: UILabel, mitevex.ucLabel\n");
        Prefab("wnd/lwPlain", ": UIPanel, mitevex.ucWnd haveLuaFile=false\n");
        Lua("wnd/lwDup.lua", "lwDup = {}\nfunction lwDup.onCreate(w) x = w:arg('_x') none = w:arg('_none') w.enableUpdate = true end");
        StartGame(Imports + "function gameInit() dup = LW.create('lwDup') plain = LW.create('lwPlain') end");
        Host.Frame();
        var dup = (ucWnd)G("dup");
        // The two _x children clash: arg returns the one under box and logs the duplicate name.
        Assert.Same(dup.transform.Find("box/_x").GetComponent<ucLabel>(), G("x"));
        Assert.True(Logged("Exist Argument Name: _x"));
        // A missing argument yields nil and a log line; enableUpdate without an onUpdate function
        // is logged as well.
        Assert.Null(G("none"));
        Assert.True(Logged("ucWnd lwDup has no argument: _none"));
        Assert.True(Logged("lua function `lwDup.onUpdate` not exists."));
        // haveLuaFile=false keeps the window from loading any script, so nothing is logged under
        // its name.
        Assert.False(Logged("lwPlain"));
        LuaUnity.doString("LU.destroyImmediate(dup.gameObject) LU.destroyImmediate(plain.gameObject)");
        // Destroying a window without an onDestroy function logs nothing and raises no error.
        Assert.False(Logged("lwDup.onDestroy"));
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void LuaWinPlacesUiAndConvertsCoordinates()
    {
        // ScrHeight follows UIRoot.manualHeight; this temporary root is destroyed before the game
        // builds its own.
        var root = new GameObject("UIRoot").AddComponent<UIRoot>();
        root.manualHeight = 800;
        Assert.Equal(800, LuaWin.ScrHeight);
        Object.DestroyImmediate(root.gameObject);
        Prefab("ui/uuLabel", ": UILabel depth=1, mitevex.ucLabel\nsub: UISprite depth=2 .active=false\n");
        StartGame(Imports + @"
function gameInit()
    holder = LU.instancePrefab('ui/uuLabel', GM.uiRoot, 0, 0, 0)
    plain = LW.createUI('uuLabel', nil)
    paneled = LW.createUIWithPanel('uuLabel', holder, 12000)
    LW.addDepthAll(plain.gameObject, 5)
    win = LW.world2win(V3.__new(1, -1, 0))
    world = LW.win2world(win)
end");
        var plain = (ucBase)G("plain");
        var paneled = (ucBase)G("paneled");
        Assert.Same(LuaWin.UIRoot, plain.transform.parent);
        var panel = paneled.transform.parent.GetComponent<UIPanel>();
        Assert.Equal("uuLabelPanel", panel.name);
        Assert.Same(((GameObject)G("holder")).transform, panel.transform.parent);
        // createUIWithPanel wraps the UI in a panel named after it plus "Panel", under the given
        // parent, with both depth and sortingOrder set to 12000.
        Assert.Equal(12000, panel.depth);
        Assert.Equal(12000, panel.sortingOrder);
        // addDepthAll adds 5 to every widget, the inactive child included: 1 becomes 6 and 2
        // becomes 7; the paneled copy keeps depth 1.
        Assert.Equal(6, plain.GetComponent<UILabel>().depth);
        Assert.Equal(7, plain.transform.Find("sub").GetComponent<UISprite>().depth);
        Assert.Equal(1, paneled.GetComponent<UILabel>().depth);
        // world2win and win2world round-trip: (1, -1, 0) becomes (360, -360, 0) and back.
        Assert.Equal(new Vector3(360, -360, 0), (Vector3)G("win"));
        Assert.Equal(new Vector3(1, -1, 0), (Vector3)G("world"));
    }

    [Fact]
    public void GameMainServesLuaTicksEventsJavaCallsAndStrings()
    {
        // javaCall is only served on Android, so the platform is set before the game starts.
        Application.platform = RuntimePlatform.Android;
        StartGame(Imports + @"
gd = { s = { [7] = 'seven' } }
function gd.str(id) return gd.s[id] end
function gameInit()
    GM.regTick(0.5, function() ticked = true end)
    GM.regAppEvent(2, function() backs = (backs or 0) + 1 end)
    GM.regAppEvent(1, function(p) paused = p end)
    GM.javaCall('login', function(err, r) jerr = err jr = r end, { 'u1', 'p2' })
    s7 = GM.langStr(7)
    s8 = GM.langStr(8)
    sameTb = GM.tb('gd.s') == gd.s
end");
        Assert.Equal("seven", G("s7"));
        // langStr uses gd.str, and when that returns nil the id is given back as a string.
        Assert.Equal("8", G("s8"));
        Assert.Equal(true, G("sameTb"));
        // The Java answer arrives later, as the call name with its arguments joined after a colon.
        Assert.True(Host.RunUntil(() => G("jr") != null, 1));
        Assert.Equal("login:u1,p2", G("jr"));
        Assert.Null(G("jerr"));
        // The 0.5 s tick has not fired during gameInit and fires within the following second.
        Assert.Null(G("ticked"));
        Assert.True(Host.RunUntil(() => G("ticked") != null, 1));
        // App event 2 fires on Escape and app event 1 on pause, with the paused state as its
        // argument.
        Input.PressKey(KeyCode.Escape);
        Host.Run(0.2f);
        Assert.Equal(1.0, G("backs"));
        Host.Pause(true);
        Assert.Equal(true, G("paused"));
    }

    [Fact]
    public void LuaCallErrorsAreWarnedLoggedOrThrownWithOrWithoutStack()
    {
        StartGame(Imports + @"
function bad() error('boom') end
function gameInit()
    missing = LU.callLua('nope')
    quiet = select('#', LU.callLuaIfExist('bad'), 'next')
    none = LU.callLuaIfExist('nope')
    thrown = select(2, pcall(LU.callLua, 'bad'))
    _, noFile = pcall(LU.loadLua, 'none.lua')
    noPrefab = LU.instancePrefab('p/none', nil)
    noAnim = LU.animationTime(GM.uiRoot)
    _, posErr = pcall(LU.instancePrefab, 'p/none', nil, V3.__new(1, 2, 3))
end
function gameUpdate() if failNow then error('upd') end end");
        // callLua of a missing function logs and returns nil; callLuaIfExist logs an error from
        // bad once and does not raise.
        Assert.True(Logged("lua function `nope` not exists."));
        Assert.Single(log, l => l.StartsWith("Error: bad(): LuaInterface.LuaScriptException: ") && l.Contains("boom"));
        Assert.Null(G("missing"));
        // A call that is not last in a Lua argument list is cut to one value, so 2 shows only that
        // the call returned without raising.
        Assert.Equal(2.0, G("quiet"));
        Assert.Null(G("none"));
        Assert.Contains("boom", (string)G("thrown"));
        // pcall catches the errors raised by callLua and by loadLua of a missing file.
        Assert.Contains("cannot open none.lua", (string)G("noFile"));
        // A missing prefab logs and yields nil, but the Vector3 overload raises instead (posErr).
        Assert.Null(G("noPrefab"));
        Assert.True(Logged("FILE NOT FOUND: p/none"));
        Assert.Equal(0.0, G("noAnim"));
        Assert.True(Logged("no animation component in gameobject: UIRoot"));
        Assert.NotNull(G("posErr"));

        // Each frame gameUpdate raises; the default and luaErrorStack() include a stack traceback,
        // luaErrorStack(false) leaves it out, giving the pattern true, false, true.
        LuaUnity.doString("failNow = true");
        Host.Frame();
        LuaUnity.doString("GM.luaErrorStack(false)");
        Host.Frame();
        LuaUnity.doString("GM.luaErrorStack()");
        Host.Frame();
        var errs = log.Where(l => l.StartsWith("Exception: LuaScriptException: script/globals.lua:") && l.Contains("upd")).ToList();
        Assert.Equal(3, errs.Count);
        Assert.Equal(new[] { true, false, true }, errs.Select(l => l.Contains("stack traceback:\n") && l.Contains("in gameUpdate")));
    }

    [Fact]
    public void GameMainRejectsBadAppEventsAndJavaAnswers()
    {
        StartGame(Imports + @"
function gameInit()
    GM.regAppEvent(0, function() zero = true end)
    GM.regAppEvent(3, function() three = true end)
    GM.javaCall('offDevice', function() offDevice = true end, nil)
end");
        // Events 0 and 3 are rejected with a log, and their callbacks never run.
        Assert.True(Logged("Invalid regAppEvent: 0"));
        Assert.True(Logged("Invalid regAppEvent: 3"));
        // javaCall off Android logs and never calls back.
        Assert.True(Logged("javaCall only run in Android: offDevice"));

        Application.platform = RuntimePlatform.Android;
        LuaUnity.doString("GM.javaCall('ask', function(e, r) err = e res = r end, nil)");
        var gm = GameObject.Find("_gamemain");
        // Answers take the form seq#error#result: a malformed one, a non-numeric seq and an
        // unknown seq are each logged, while "0#denied#none" completes call 0.
        foreach (var answer in new[] { "garbage", "x#e#r", "99#e#r", "0#denied#none" }) gm.SendMessage("onJavaCall", answer);
        Assert.True(Logged("parse onJavaCall result something error: garbage"));
        Assert.True(Logged("parse onJavaCall seq failed, result: x#e#r"));
        Assert.True(Logged("parse onJavaCall seq not found, result: 99#e#r"));
        Assert.Equal("denied", G("err"));
        Assert.Equal("none", G("res"));
        // The host's own answer for the call then arrives and overwrites both globals.
        Host.Run(0.2f);
        Assert.Equal("ask:", G("res"));
        Assert.Null(G("err"));
        Assert.Null(G("offDevice"));
        Assert.Null(G("zero"));
        Assert.Null(G("three"));
    }

    public override void Dispose()
    {
        // Restores the static LuaFunction.gErrFunc from LuaState.gErrFunc before the base cleanup,
        // so a value left by one test does not reach the next.
        LuaFunction.gErrFunc = LuaState.gErrFunc;
        base.Dispose();
    }
}
