// Shared test helpers: a fresh engine and data folder per test, the files the game reads, the log, the server
// stand-in, and the start as the example makes it (Scene.Build), for tests that start the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> log = new List<string>();
    protected StubServer server;
    protected const string Strings = "{ \"9901\": { \"string\": \"Tips\" }, \"9902\": { \"string\": \"Loading...\" } }";

    protected GameTest()
    {
        Host.Reset();
        Directory.CreateDirectory(data);
        Application.dataPath = data;
        Application.persistentDataPath = Path.Combine(data, "save");
        Application.logMessageReceived += (msg, stack, type) => log.Add(type + ": " + msg);
    }

    public virtual void Dispose()
    {
        Host.Reset();
        if (server != null) server.Stop();
        try { Directory.Delete(data, true); } catch (IOException) { }
    }

    /// <summary>Writes a file under dataPath (text or bytes) and returns its full path.</summary>
    protected string Write(string path, object content)
    {
        var full = Path.Combine(data, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        if (content is byte[] bytes) File.WriteAllBytes(full, bytes);
        else File.WriteAllText(full, (string)content);
        return full;
    }

    /// <summary>A Resources asset: prefab text, Lua source (lua/NAME.bytes) or any file.</summary>
    protected void Resource(string path, string text) { Write("Resources/" + path, text); }
    protected void Prefab(string path, string text) { Resource(path + ".prefab", text); }
    protected void Lua(string path, string code) { Resource("lua/" + path + ".bytes", code); }

    protected bool Logged(string part) { return log.Any(l => l.Contains(part)); }

    /// <summary>Frames until done, giving abLoader's worker threads real time.</summary>
    protected static bool Wait(Func<bool> done) { return Host.RunUntil(() => { Thread.Sleep(10); return done(); }, 300); }

    /// <summary>A bundle as the patch server and savePath hold it: a zip of the entries, encoded with the game's key.</summary>
    protected static byte[] Bundle(params (string name, string text)[] entries)
    {
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
            foreach (var e in entries) {
                using (var w = new StreamWriter(zip.CreateEntry(e.name).Open())) w.Write(e.text);
            }
        }
        return abLoader.encode(ms.ToArray());
    }

    /// <summary>The head of a PNG file of the given size (what a Texture2D reads its size from).</summary>
    protected static byte[] Png(byte w, byte h)
    {
        var png = new byte[24];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.CopyTo(png, 0);
        (png[19], png[23]) = (w, h);
        return png;
    }

    /// <summary>The server stand-in on a free port, answering from dataPath/server (one per test).</summary>
    protected StubServer Server()
    {
        Directory.CreateDirectory(Path.Combine(data, "server"));
        return server ?? (server = StubServer.Start(0, Path.Combine(data, "server")));
    }

    /// <summary>A profile as profile.json holds it (ProfileFields) under id 1.</summary>
    protected static string Profile(string url, string abVersion = "1", bool debug = true)
    {
        return "{ \"1\": " + ProfileFields(url, abVersion, debug) + " }";
    }

    protected static string ProfileFields(string url, string abVersion = "1", bool debug = true)
    {
        return "{ \"id\": 1, \"name\": \"Test\", \"agent\": \"test\", \"version\": \"1.0\", \"abVersion\": \"" + abVersion
            + "\", \"accountURL\": \"" + url + "\", \"serverURL\": \"" + url + "\", \"patchURL\": \"" + url
            + "\", \"ggPackageKey\": \"key\", \"ggPackageURL\": \"" + url + "client\", \"debug\": " + (debug ? "true" : "false") + " }";
    }

    /// <summary>
    /// The start as the example makes it (Scene.Build), with the profile pointing at the server stand-in, the server
    /// answering the handshake with `handshake` (none: `{}`) and globals.lua as given; frames are run by the caller.
    /// </summary>
    protected abPatchUI Launch(string handshake = null, string globalsLua = "function gameInit() end", bool debug = true, bool ab = false)
    {
        Write("profile.json", Profile(Server().Url, "1", debug));
        Write("strings.json", Strings);
        if (handshake != null) Write("server/Account/Handshake.json", handshake);
        Lua("script/globals.lua", globalsLua);
        return Scene.Build(data, 1, ab);
    }

    /// <summary>The game past the launcher's hand-over: runs frames until gameInit has run.</summary>
    protected GameMain StartGame(string globalsLua)
    {
        var gm = Launch(null, globalsLua).gm;
        Assert.True(Host.RunUntil(() => gm.isInited(GameMain.INITFLAG_LOADAB), 10), "gameInit did not run\n" + string.Join("\n", log));
        return gm;
    }
}
