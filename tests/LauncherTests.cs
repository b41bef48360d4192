// The start: the launcher's handshake and patch, its hand-over to GameMain, and its error path, driven as the
// example drives them (Scene.Build, frames, messages sent to scene objects).
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using mitevex;
using UnityEngine;
using Xunit;

public class LauncherTests : GameTest
{
    const string Strings = "{ \"9901\": { \"string\": \"Tips\" }, \"9902\": { \"string\": \"Loading...\" } }";

    /// <summary>A bundle as the patch server holds it: a zip of the entries, encoded with the game's key.</summary>
    static byte[] Bundle(string name, string text)
    {
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
            using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text);
        }
        return abLoader.encode(ms.ToArray());
    }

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
        Write("profile.json", Profile(server.Url, "1"));
        Write("strings.json", Strings);
        Write("server/Account/Handshake.json", "{ \"profile\": " + ProfileFields(server.Url, "2") + " }");
        abLoader.init("1res/", "2ab/", null, GameMain.CRYPT_KEY);
        var core = Bundle("core.txt", "core");
        var oldScript = Bundle("globals.lua.bytes", "function gameInit() end");
        var script = Bundle("globals.lua.bytes",
            "frames = 0\nfunction gameInit() print('gameInit ran') end\nfunction gameUpdate(dt) frames = frames + 1 end");
        Write("save/2ab/0/core.ab", core);
        Write("save/2ab/lua/script.ab", oldScript);
        Infos("1", ("0/core.ab", core), ("lua/script.ab", oldScript)).save(Path.Combine(data, "save/2ab/abInfos.bytes"));
        Write("server/android/0/core.ab", core);
        Write("server/android/lua/script.ab", script);
        Infos("2", ("0/core.ab", core), ("lua/script.ab", script)).save(Path.Combine(data, "server/android/abInfos.bytes"));

        var ui = Scene.Build(data, 1, true);
        Assert.True(Host.RunUntil(() => !ui.gameObject.activeSelf, 300), "the launcher did not close\n" + string.Join("\n", log));

        var gets = server.Requests.Where(r => r.method == "GET").Select(r => r.path).ToList();
        Assert.Equal(new[] { "/android/abInfos.bytes", "/android/lua/script.ab" }, gets);
        Assert.Equal("Account/Handshake", server.Requests.First(r => r.method == "POST").fields["a"]);
        Assert.Equal("v1.0.2", Scene.Find("UIRoot/launcher/_lblVersion").GetComponent<UILabel>().text);
        Assert.Equal("2", GameMain.abVersion);
        Assert.True(Logged("gameInit ran"));
        var frames = (double)LuaUnity.l["frames"];
        Host.Frame();
        Assert.Equal(frames + 1, (double)LuaUnity.l["frames"]);
    }

    [Fact]
    public void HandshakeFailureShowsTheMessageBoxAndReloadRetries()
    {
        var server = Server();
        var url = server.Url;
        server.Stop();
        Write("profile.json", Profile(url));
        Write("strings.json", Strings);
        Lua("script/globals.lua", "function gameInit() end");

        var ui = Scene.Build(data, 1, false);
        var msgBox = Scene.Find("UIRoot/launcher/pMsgBox");
        Host.Frame();
        Assert.True(Host.RunUntil(() => msgBox.activeSelf, 10));
        Assert.Equal("can not do handshake. server: " + url, msgBox.transform.Find("lblError").GetComponent<UILabel>().text);

        server = StubServer.Start(server.Port, Path.Combine(data, "server"));
        try {
            Write("save/2ab/old.ab", "old");
            ui.gameObject.SendMessage("onReset");
            Assert.False(Directory.Exists(Path.Combine(data, "save/2ab")));
            Assert.True(Host.RunUntil(() => ui.gm.isInited(GameMain.INITFLAG_LOADAB), 10), "no hand-over after the retry");
            Assert.False(msgBox.activeSelf);
            Assert.Single(server.Requests, r => r.fields["a"] == "Account/Handshake");
        } finally {
            server.Stop();
        }
    }
}
