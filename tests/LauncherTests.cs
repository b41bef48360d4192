// The start: the launcher's handshake and patch, its hand-over to GameMain, its error paths, the story, the player's
// jump and the debug tools, driven as the example drives them (Scene.Build, frames, messages to scene objects, keys).
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using mitevex;
using UnityEngine;
using Xunit;

public class LauncherTests : GameTest
{
    /// <summary>
    /// Computes crc and size from the bundle bytes with utils.crc, so each entry matches the bytes
    /// written beside it.
    /// </summary>
    static abInfoManager Infos(string version, params (string file, byte[] bytes)[] files)
    {
        var m = new abInfoManager { version = version };
        foreach (var f in files) {
            m.addInfo(f.file, new abInfo { abFile = f.file, crc = utils.crc(f.bytes), size = f.bytes.Length });
        }
        return m;
    }

    [Fact]
    public void PatchesTheChangedBundleThenHandsOverToTheGame()
    {
        var server = Server();
        // The local profile is built with "1" and the handshake answers with a profile built with
        // "2"; after hand-over the label reads v1.0.2.
        Write("profile.json", Profile(server.Url, "1"));
        Write("strings.json", Strings);
        Write("server/Account/Handshake.json", "{ \"profile\": " + ProfileFields(server.Url, "2") + " }");
        // init runs before the abInfos files below are saved and uses the same CRYPT_KEY.
        abLoader.init("1res/", "2ab/", null, GameMain.CRYPT_KEY);
        var core = Bundle(("core.txt", "core"));
        var oldScript = Bundle(("globals.lua.bytes", "function gameInit() end"));
        var script = Bundle(("globals.lua.bytes",
            "frames = 0\nfunction gameInit() print('gameInit ran') end\nfunction gameUpdate(dt) frames = frames + 1 end"));
        // Locally, core and the old script are listed under version 1; the server lists the same
        // core and a new script under version 2, so only lua/script.ab differs.
        Write("save/2ab/0/core.ab", core);
        Write("save/2ab/lua/script.ab", oldScript);
        Infos("1", ("0/core.ab", core), ("lua/script.ab", oldScript)).save(Path.Combine(data, "save/2ab/abInfos.bytes"));
        Write("server/android/0/core.ab", core);
        Write("server/android/lua/script.ab", script);
        Infos("2", ("0/core.ab", core), ("lua/script.ab", script)).save(Path.Combine(data, "server/android/abInfos.bytes"));

        // Scene.Build starts the launcher, and the launcher deactivates its own object once the
        // game has taken over.
        var ui = Scene.Build(data, 1, true);
        Assert.True(Wait(() => !ui.gameObject.activeSelf), "the launcher did not close\n" + string.Join("\n", log));

        // Exactly two GETs are made, the info list and the one changed bundle; core, whose crc and
        // size match, is not fetched.
        var gets = server.Requests.Where(r => r.method == "GET").Select(r => r.path).ToList();
        Assert.Equal(new[] { "/android/abInfos.bytes", "/android/lua/script.ab" }, gets);
        // The handshake is a POST whose field a names the action.
        Assert.Equal("Account/Handshake", server.Requests.First(r => r.method == "POST").fields["a"]);
        Assert.Equal("v1.0.2", Scene.Find("UIRoot/launcher/_lblVersion").GetComponent<UILabel>().text);
        Assert.Equal("2", GameMain.abVersion);
        Assert.True(Logged("gameInit ran"));
        // After hand-over gameUpdate runs once per frame, so a single Host.Frame adds exactly one
        // to frames.
        var frames = (double)LuaUnity.l["frames"];
        Host.Frame();
        Assert.Equal(frames + 1, (double)LuaUnity.l["frames"]);
    }

    [Fact]
    public void HandshakeFailureShowsTheMessageBoxAndReloadRetries()
    {
        var server = Server();
        var url = server.Url;
        // Stopped at once so its URL refuses connections; the port is kept to restart a server on
        // the same URL later.
        server.Stop();
        Write("profile.json", Profile(url));
        Write("strings.json", Strings);
        // Supplies the globals script the game runs after hand-over.
        Lua("script/globals.lua", "function gameInit() end");

        var ui = Scene.Build(data, 1, false);
        var msgBox = Scene.Find("UIRoot/launcher/pMsgBox");
        Host.Frame();
        Assert.True(Host.RunUntil(() => msgBox.activeSelf, 10));
        Assert.Equal("can not do handshake. server: " + url, msgBox.transform.Find("lblError").GetComponent<UILabel>().text);
        ui.gameObject.SendMessage("onReset"); // fresh install: nothing downloaded yet, the handshake is tried again
        Assert.True(Host.RunUntil(() => msgBox.activeSelf, 10));

        // Restarts on the same port so the profile's URL now answers, serving files from the data
        // folder's server directory.
        server = StubServer.Start(server.Port, Path.Combine(data, "server"));
        try {
            // A stray file in save/2ab; the reset below removes the whole folder before retrying.
            Write("save/2ab/old.ab", "old");
            ui.gameObject.SendMessage("onReset");
            Assert.False(Directory.Exists(Path.Combine(data, "save/2ab")));
            // Hand-over shows as INITFLAG_LOADAB, and exactly one handshake reaches the new
            // server.
            Assert.True(Host.RunUntil(() => ui.gm.isInited(GameMain.INITFLAG_LOADAB), 10), "no hand-over after the retry");
            Assert.False(msgBox.activeSelf);
            Assert.Single(server.Requests, r => r.fields["a"] == "Account/Handshake");
        } finally {
            server.Stop();
        }
    }

    /// <summary>
    /// Reads a private instance field declared on the base class of the GameConsole component by
    /// reflection and returns it boxed.
    /// </summary>
    static object Console(string field)
    {
        var console = Scene.Find("UIRoot/dev").GetComponent("GameConsole");
        return console.GetType().BaseType.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(console);
    }

    /// <summary>
    /// Presses a key and runs two frames, after which the tests expect its effect.
    /// </summary>
    static void Key(KeyCode key)
    {
        Input.PressKey(key);
        Host.Frame();
        Host.Frame();
    }

    [Fact]
    public void NewClientVersionShowsTheExitDialog()
    {
        // Launch starts the launcher against the test server with this handshake answer;
        // server.Url below belongs to that server.
        var ui = Launch("{ \"newClientVersion\": \"1.1\" }");
        var exit = Scene.Find("UIRoot/launcher/pExitGame");
        Assert.True(Host.RunUntil(() => exit.activeSelf, 10));
        // A second later the game object is still inactive, so a newer client version never hands
        // over.
        Host.Run(1);
        Assert.False(ui.gm.gameObject.activeSelf);
        ui.gameObject.SendMessage("onExit");
        // onExit opens the server URL with "client" appended.
        Assert.True(Logged("OpenURL: " + server.Url + "client"));
    }

    [Fact]
    public void ClickOnTheStoryBackgroundSkipsItAndLetsTheLauncherClose()
    {
        var ui = Launch("{}");
        var story = Scene.Find("UIRoot/launcher/_story");
        Assert.True(Host.RunUntil(() => story.activeSelf, 10));
        // While the story shows, bundles are already loaded but INITFLAG_LOGO_STORY stays unset.
        Host.Run(1);
        Assert.True(ui.gm.isInited(GameMain.INITFLAG_LOADAB));
        Assert.False(ui.gm.isInited(GameMain.INITFLAG_LOGO_STORY));
        // Clicking the background hides the story at once, sets the flag, and then lets the
        // launcher close within a second.
        story.transform.Find("bg").gameObject.SendMessage("OnClick");
        Host.Frame();
        Assert.False(story.activeSelf);
        Assert.True(ui.gm.isInited(GameMain.INITFLAG_LOGO_STORY));
        Assert.True(Host.RunUntil(() => !ui.gameObject.activeSelf, 1));
    }

    [Fact]
    public void DebugKeysPauseOpenTheGameMasterAndSetTheSpeed()
    {
        // The window's onCreate counts its runs in gmOpened, so re-creating it can be told from
        // re-showing it.
        Prefab("wnd/lwGameMaster", ": UIPanel, mitevex.ucWnd");
        Lua("wnd/lwGameMaster.lua", "lwGameMaster = {}\nfunction lwGameMaster.onCreate(w) gmOpened = (gmOpened or 0) + 1 end");
        var ui = Launch("{}");
        Assert.True(Host.RunUntil(() => ui.gm.isInited(GameMain.INITFLAG_LOADAB), 10));

        // BackQuote toggles pause: speed 0 with UI disabled, then speed 1 with UI enabled again.
        Key(KeyCode.BackQuote);
        Assert.Equal(0f, GameMain.gameSpeed);
        Assert.False(GameMain.uiEnabled);
        Key(KeyCode.BackQuote);
        Assert.Equal(1f, GameMain.gameSpeed);
        Assert.True(GameMain.uiEnabled);

        // F1 creates lwGameMaster under UIRoot; its onCreate has run once the extra frame has
        // passed.
        Key(KeyCode.F1);
        var gm = Scene.Find("UIRoot/lwGameMaster");
        Assert.NotNull(gm);
        Host.Frame();
        Assert.Equal(1.0, LuaUnity.l["gmOpened"]);
        // A second F1 hides the window instead of destroying it.
        Key(KeyCode.F1);
        Assert.False(gm.activeSelf);
        // With the mouse held, the cursor circles (640, 360) at radius 150 in 14 steps of 0.5 rad,
        // a little over one turn; this shows the window again without creating it anew, as
        // gmOpened stays 1.
        Input.SetMouseButton(0, true);
        for (double a = 0; a < 7; a += 0.5) {
            Input.mousePosition = new Vector3((float)(640 + 150 * System.Math.Cos(a)), (float)(360 + 150 * System.Math.Sin(a)), 0);
            Host.Frame();
        }
        Assert.True(gm.activeSelf);
        Assert.Equal(1.0, LuaUnity.l["gmOpened"]);
        // F5 destroys the window and re-creates it with the rewritten script, so onCreate sets 10;
        // "gm == null" relies on Unity's equality for destroyed objects.
        Lua("wnd/lwGameMaster.lua", "lwGameMaster = {}\nfunction lwGameMaster.onCreate(w) gmOpened = 10 end");
        Key(KeyCode.F5);
        Assert.True(gm == null);
        Assert.Equal(10.0, LuaUnity.l["gmOpened"]);
        gm = Scene.Find("UIRoot/lwGameMaster");
        Key(KeyCode.F1);
        Assert.False(gm.activeSelf);
        Key(KeyCode.F1);
        Assert.True(gm.activeSelf);
        // Only one lwGameMaster exists under UIRoot, counting inactive windows.
        Assert.Single(GameObject.Find("UIRoot").GetComponentsInChildren<ucWnd>(true), w => w.name == "lwGameMaster");

        // Each number key sets the game speed to its digit.
        foreach (var (key, speed) in new[] { (KeyCode.Alpha2, 2f), (KeyCode.Alpha3, 3f), (KeyCode.Alpha4, 4f), (KeyCode.Alpha9, 9f), (KeyCode.Alpha1, 1f) }) {
            Key(key);
            Assert.Equal(speed, GameMain.gameSpeed);
        }
    }

    [Fact]
    public void GameConsoleShowsTheLogAndPopsUpOnAnError()
    {
        // gameUpdate raises an error only once the Lua global broken is set.
        var ui = Launch("{}", "function gameInit() end\nfunction gameUpdate() if broken then error('lua broke') end end");
        Assert.True(Host.RunUntil(() => ui.gm.isInited(GameMain.INITFLAG_LOADAB), 10));
        Debug.Log("hello console");
        Host.Frame();
        // Each console log entry has a public message field holding the logged text.
        Assert.Contains(((IList)Console("logs")).Cast<object>(), l => (string)l.GetType().GetField("message").GetValue(l) == "hello console");
        Assert.False((bool)Console("visible"));
        Key(KeyCode.BackQuote);
        Assert.True((bool)Console("visible"));
        Key(KeyCode.BackQuote);
        Assert.False((bool)Console("visible"));
        // A Lua error in gameUpdate makes the console visible on its own within two frames.
        LuaUnity.l["broken"] = true;
        Host.Frame();
        Host.Frame();
        Assert.True((bool)Console("visible"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheDevToolsStayOnlyWithADebugProfile(bool debug)
    {
        var ui = Launch("{}", debug: debug);
        var dev = Scene.Find("UIRoot/dev");
        // The dev object starts inactive; after hand-over it is active only with a debug profile,
        // and the null check allows for it having been destroyed.
        Assert.False(dev.activeSelf);
        Assert.True(Host.RunUntil(() => ui.gm.isInited(GameMain.INITFLAG_LOADAB), 10));
        Assert.Equal(debug, dev != null && dev.activeSelf);
    }

    [Fact]
    public void OnPlayerJumpJumpsAndLands()
    {
        var ui = Launch("{}");
        var player = Scene.Find("UIRoot/launcher/pPlayer/lowsai/root").transform;
        // At rest the player stands at y 0.
        Host.Run(0.5f);
        Assert.Equal(0f, player.localPosition.y);
        ui.gameObject.SendMessage("onPlayerJump");
        // 0.2 s after the jump the player is between 50 and 300 units up.
        Host.Run(0.2f);
        var y = player.localPosition.y;
        Assert.InRange(y, 50f, 300f);
        // A second jump in the air adds no lift: one frame later y is still below the earlier
        // height plus 30.
        ui.gameObject.SendMessage("onPlayerJump");
        Host.Frame();
        Assert.True(player.localPosition.y < y + 30, "jumped again in the air");
        Assert.True(Host.RunUntil(() => player.localPosition.y <= 0, 2), "did not land");
        // After landing, y stays at 0 and x moves forward by at most 10 in half a second.
        var x = player.localPosition.x;
        Host.Run(0.5f);
        Assert.Equal(0f, player.localPosition.y);
        Assert.InRange(player.localPosition.x - x, 0f, 10f);
    }

    [Fact]
    public void PushedLuaCodeRunsAfterGameInit()
    {
        // The pushed code reads inited, so pushed being true shows it ran after gameInit.
        var ui = Launch("{ \"pushLuaCode\": \"pushed = inited\" }", "function gameInit() inited = true end");
        Assert.True(Host.RunUntil(() => ui.gm.isInited(GameMain.INITFLAG_LOADAB), 10));
        Assert.Equal(true, LuaUnity.l["pushed"]);
    }

    [Theory]
    [InlineData("", "")]
    [InlineData(", \"forcePatch\": 0", "/android/abInfos.bytes /android/b.ab")]
    [InlineData(null, null)]
    public void TheHandshakeAnswerDecidesWhetherToPatch(string profileExtra, string gets)
    {
        // The local copy of b.ab is old under version 1, while the server lists a new one under
        // version 2.
        abLoader.init("1res/", "2ab/", null, GameMain.CRYPT_KEY);
        var b = Bundle(("b.txt", "new"));
        Write("save/2ab/b.ab", Bundle(("b.txt", "old")));
        Infos("1", ("b.ab", Bundle(("b.txt", "old")))).save(Path.Combine(data, "save/2ab/abInfos.bytes"));
        Write("server/android/b.ab", b);
        // The handshake and server list are written after Launch but before the first Host.Frame,
        // which is when the launcher starts reading them.
        var ui = Launch(null, ab: true);
        Infos("2", ("b.ab", b)).save(Path.Combine(data, "server/android/abInfos.bytes"));
        var p = ProfileFields(server.Url, "1");
        // Dropping the last two characters of the profile fields puts profileExtra inside the
        // profile object, and " } }" closes the profile and the answer; null sends text that is
        // not JSON.
        Write("server/Account/Handshake.json", profileExtra == null ? "no json"
            : "{ \"profile\": " + p.Substring(0, p.Length - 2) + profileExtra + " } }");
        var msgBox = Scene.Find("UIRoot/launcher/pMsgBox");
        Host.Frame();
        Assert.True(Host.RunUntil(() => ui.gm.gameObject.activeSelf || msgBox.activeSelf, 10));
        // Without forcePatch nothing is fetched, with forcePatch 0 the list and b.ab are fetched,
        // and bad JSON shows the parse error instead of starting the game.
        Assert.Equal(gets != null, ui.gm.gameObject.activeSelf);
        if (gets == null) Assert.Equal("parse handshake data failed.", msgBox.transform.Find("lblError").GetComponent<UILabel>().text);
        else Assert.Equal(gets, string.Join(" ", server.Requests.Where(r => r.method == "GET").Select(r => r.path)));
    }

    [Fact]
    public void AFailedDownloadShowsTheErrorAndReloadFetchesOnlyWhatIsMissing()
    {
        abLoader.init("1res/", "2ab/", null, GameMain.CRYPT_KEY);
        var a = Bundle(("a.txt", "a"));
        var b = Bundle(("b.txt", "a longer bundle"));
        var ui = Launch(null, ab: true);
        Write("server/Account/Handshake.json", "{ \"profile\": " + ProfileFields(server.Url, "2") + " }");
        Write("server/android/a.ab", a);
        // The list names b.ab but only a.ab is on the server, so b.ab returns 404.
        Infos("2", ("a.ab", a), ("b.ab", b)).save(Path.Combine(data, "server/android/abInfos.bytes"));

        var msgBox = Scene.Find("UIRoot/launcher/pMsgBox");
        Host.Frame();
        Assert.True(Host.RunUntil(() => msgBox.activeSelf, 20));
        Assert.Equal("404 Not Found", msgBox.transform.Find("lblError").GetComponent<UILabel>().text);
        // b.ab is requested four times before the error is shown.
        Assert.Equal(4, server.Requests.Count(r => r.path == "/android/b.ab"));

        Write("server/android/b.ab", b);
        var before = server.Requests.Count;
        // onReload fetches the list again and only b.ab; a.ab, already downloaded, is not
        // requested again.
        ui.gameObject.SendMessage("onReload");
        Assert.True(Host.RunUntil(() => ui.gm.gameObject.activeSelf, 10));
        Assert.Equal(new[] { "/android/abInfos.bytes", "/android/b.ab" },
            server.Requests.Skip(before).Where(r => r.method == "GET").Select(r => r.path));
        Assert.Equal("v1.0.2", Scene.Find("UIRoot/launcher/_lblVersion").GetComponent<UILabel>().text);
    }
}
