// Data: preferences, the bundle list (abInfoManager), local and downloaded bundles (abLoader), GameJson.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using mitevex;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds on the GameTest host: paths in Write and File calls are relative to its data folder, and
/// StartGame, Bundle, Server and Wait come from it.
/// </summary>
public class DataTests : GameTest
{
    /// <summary>
    /// Empty gameInit and gameUpdate let a game start without any script logic of its own, so only
    /// the data layer is exercised.
    /// </summary>
    const string Globals = "function gameInit() end\nfunction gameUpdate() end";

    /// <summary>
    /// Makes a manager with the given version and one abInfo per tuple, keyed by its file name; for
    /// example, Infos("1", ("a.ab", 1, 10)) gives version "1" and one entry a.ab with crc 1 and
    /// size 10.
    /// </summary>
    static abInfoManager Infos(string version, params (string file, uint crc, long size)[] files)
    {
        var m = new abInfoManager { version = version };
        foreach (var f in files) m.addInfo(f.file, new abInfo { abFile = f.file, crc = f.crc, size = f.size });
        return m;
    }

    [Fact]
    public void PreferencesAreEncryptedAndKeptPerProfile()
    {
        var gm = StartGame(Globals);
        GameMain.prefSave("token", "abc 123");
        // The empty and null saves do not overwrite the stored value: after the restart below,
        // "abc 123" is still read back.
        GameMain.prefSave("token", "");
        GameMain.prefSave("token", null);
        // Written directly under the profile-1 prefix without encryption; prefLoad still returns
        // it, so plain values are accepted on load.
        PlayerPrefs.SetString("1/raw", "plain");
        // The saved file holds keys as profile prefix, slash, name and then a tab; the plaintext
        // of the value must not appear in it.
        var file = File.ReadAllText(Path.Combine(data, "save/PlayerPrefs.txt"));
        Assert.Contains("1/token\t", file);
        Assert.DoesNotContain("abc", file);

        // A host reset and a fresh game check that prefs come back from the saved file after a
        // restart.
        Host.Reset();
        gm = StartGame(Globals);
        Assert.Equal("abc 123", GameMain.prefLoad("token"));
        Assert.Equal("plain", GameMain.prefLoad("raw"));
        Assert.Null(GameMain.prefLoad("other"));
        // Switching the profile switches the key prefix, so profile 2 starts empty and keeps its
        // own value, while profile 1's value is untouched.
        gm.profileType = GameMain.ProfileType._2_Dev202;
        Assert.Null(GameMain.prefLoad("token"));
        GameMain.prefSave("token", "two");
        Assert.Equal("two", GameMain.prefLoad("token"));
        gm.profileType = GameMain.ProfileType._1_Local;
        Assert.Equal("abc 123", GameMain.prefLoad("token"));
    }

    [Fact]
    public void AbInfosSaveLoadAndCompareUnderTheKey()
    {
        // save and load use the key set here; swapping it later shows that a file cannot be loaded
        // under another key.
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes(GameMain.CRYPT_KEY));
        var local = Infos("1", ("a.ab", 1, 10), ("b.ab", 2, 20), ("c.ab", 3, 30));
        // The dependency is printed on an indented line under its bundle as "bundle ==>
        // asset(type)".
        local.getInfo("a.ab").addDepend("0/core.ab", "atlas", typeof(UIAtlas));
        var path = Path.Combine(data, "abInfos.bytes");
        Assert.True(local.save(path));
        Assert.True(abInfoManager.load(path, out var back));
        Assert.Equal("VERSION 1\na.ab, ver:, crc:1\n\t0/core.ab ==> atlas(UIAtlas), \nb.ab, ver:, crc:2\nc.ab, ver:, crc:3\n",
            back.ToString());
        // ToString(false) leaves out the dependency lines.
        Assert.Equal("VERSION 1\na.ab, ver:, crc:1\nb.ab, ver:, crc:2\nc.ab, ver:, crc:3\n", back.ToString(false));

        // Compared with local: a.ab is unchanged, b.ab has a new crc, c.ab differs only in size
        // (31 against 30), and d.ab is new.
        var server = Infos("2", ("a.ab", 1, 10), ("b.ab", 9, 20), ("c.ab", 3, 31), ("d.ab", 4, 40));
        var seen = new List<string>();
        // compare returns a manager with the server's version holding only the entries that differ
        // or are missing locally, in server order, and calls the callback once per entry in that
        // same order; a.ab is left out.
        var diff = server.compare(back, (ref abInfo my, ref abInfo now) => seen.Add(now.abFile));
        Assert.Equal("2", diff.version);
        Assert.Equal(new[] { "b.ab", "c.ab", "d.ab" }, diff.abInfos.Keys);
        Assert.Equal(diff.abInfos.Keys, seen);

        // save(path, false) stores dependencies without the asset name and type, so the reloaded
        // line ends after "==> "; the in-memory manager keeps them.
        Assert.True(local.save(path, false));
        Assert.True(abInfoManager.load(path, out back));
        Assert.Equal("\t0/core.ab ==> \n", back.getInfo("a.ab").ToString().Split('\n', 2)[1]);
        Assert.Contains("atlas(UIAtlas)", local.ToString());

        // With another key, load fails and hands back an empty manager; a missing file also fails.
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes("OTHERKEY"));
        Assert.False(abInfoManager.load(path, out back));
        Assert.Equal(0, back.count);
        Assert.False(abInfoManager.load(Path.Combine(data, "none.bytes"), out back));
    }

    [Fact]
    public void LocalBundlesLoadThroughTheCacheAndUnloadAfterTheirKeepTime()
    {
        var gm = StartGame(Globals);
        // Local bundles sit under save/2ab, and every load call below names them relative to that
        // folder.
        Write("save/2ab/ui/a.ab", Bundle(("hello.txt", "hi"), ("box.prefab", ": BoxCollider")));
        Write("save/2ab/ui/b.ab", Bundle(("b.txt", "bee")));
        AssetBundle b = null, b2 = null, again = null;
        // Two async loads of one bundle started together must deliver the very same AssetBundle
        // instance.
        gm.StartCoroutine(abLoader.loadBundleLocalAsync("ui/b.ab", ab => b = ab));
        gm.StartCoroutine(abLoader.loadBundleLocalAsync("ui/b.ab", ab => b2 = ab));
        Assert.True(Wait(() => b != null && b2 != null));
        Assert.Same(b, b2);
        Assert.Equal("bee", ((TextAsset)b.mainAsset).text);
        Assert.Same(b, abLoader.loadBundleLocal("ui/b.ab")); // b (kept 600 s) ends at the old end; it must not hold back a (5 s)

        // Kept for 5 seconds; later sync and async loads return the cached instance, and the async
        // callback runs at once, since "again" is checked without waiting.
        var a = abLoader.loadBundleLocal("ui/a.ab", 5);
        Assert.Equal("hi", ((TextAsset)a.mainAsset).text);
        Assert.Same(a, abLoader.loadBundleLocal("ui/a.ab"));
        gm.StartCoroutine(abLoader.loadBundleLocalAsync("ui/a.ab", ab => again = ab));
        Assert.Same(a, again);
        // Assets are found by name and type, or by type alone when the name is null; an unknown
        // bundle yields null.
        Assert.NotNull(((GameObject)abLoader.loadAssetLocal("ui/a.ab", "box", typeof(GameObject))).GetComponent<BoxCollider>());
        Assert.Equal("hi", ((TextAsset)abLoader.loadAssetLocal("ui/a.ab", null, typeof(TextAsset))).text);
        Assert.Null(abLoader.loadAssetLocal("ui/none.ab", null, typeof(TextAsset)));

        // abLoader checks its cache every 10 s of tick; the last check (static) is put 7 s back.
        typeof(abLoader).GetField("lastUpdate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Time.realtimeSinceStartup - 7);
        // Trace: with the last check 7 s back, a check falls about 3 s into this run, when a is
        // about 3 s old and within its 5 s, so it stays; the check 10 s later finds it past 5 s
        // and unloads it, while b, kept 600 s, survives.
        Host.Run(4);
        Assert.NotNull(a.mainAsset);
        Host.Run(10);
        Assert.Null(a.mainAsset);
        // Once unloaded, loading again opens a new bundle object.
        Assert.NotSame(a, abLoader.loadBundleLocal("ui/a.ab"));
        Assert.Same(b, abLoader.loadBundleLocal("ui/b.ab"));
    }

    [Fact]
    public void BundlesDownloadToSavePathAndLoadWithTheirDependencies()
    {
        var server = Server();
        var gm = StartGame(Globals);
        var core = Bundle(("atlas.txt", "core"));
        // A copy is written, so core stays a separate array for the byte comparison after the
        // download.
        Write("server/android/0/core.ab", (byte[])core.Clone());
        string[] errors = { "-", "-" };
        // On success the callback gets null; on failure it gets the HTTP status line, and no file
        // appears for the name passed as the second argument.
        gm.StartCoroutine(abLoader.download("0/core.ab", null, e => errors[0] = e));
        gm.StartCoroutine(abLoader.download("0/none.ab", "0/fonts.ab", e => errors[1] = e));
        // "-" marks a callback that has not run yet.
        Assert.True(Host.RunUntil(() => !errors.Contains("-"), 10));
        Assert.Equal(new[] { null, "404 Not Found" }, errors);
        Assert.Equal(core, File.ReadAllBytes(Path.Combine(data, "save/2ab/0/core.ab")));
        Assert.False(File.Exists(Path.Combine(data, "save/2ab/0/fonts.ab")));

        Write("save/2ab/0/fonts.ab", Bundle(("font.txt", "font")));
        var infos = Infos("1", ("ui/wnd.ab", 1, 1));
        infos.getInfo("ui/wnd.ab").addDepend("0/core.ab", "atlas", typeof(TextAsset));
        infos.getInfo("ui/wnd.ab").addDepend("0/fonts.ab", "font", typeof(TextAsset));
        // The list is saved where abFilePath puts the info file, which is where loadAbInfos reads
        // it from.
        infos.save(abLoader.abFilePath(GameMain.AB_INFOFILE));
        Assert.True(abLoader.loadAbInfos());
        // Loads the bundles ui/wnd.ab depends on; the folder is then deleted, so the assets below
        // must come from the cache and not from disk. ui/wnd.ab itself was never written.
        abLoader.loadDependBundleLocal("ui/wnd.ab");
        Directory.Delete(Path.Combine(data, "save/2ab/0"), true);
        Assert.Equal("core", ((TextAsset)abLoader.loadAssetLocal("0/core.ab", "atlas", typeof(TextAsset))).text);
        Assert.Equal("font", ((TextAsset)abLoader.loadAssetLocal("0/fonts.ab", null, typeof(TextAsset))).text);
    }

    [Fact]
    public void GameJsonReadsIdsValuesAndStrings()
    {
        // Numbers are read as long or double, and numeric ids are looked up through their string
        // key "12".
        var gj = new GameJson("{ \"12\": { \"string\": \"Tips\", \"n\": 3 }, \"ver\": 2, \"rate\": 1.5, \"name\": \"x\" }");
        Assert.True(gj.hasData);
        Assert.Equal(3L, gj.get(12)["n"]);
        Assert.Null(gj.get(13));
        // get(string) returns null for a value that is not an object.
        Assert.Null(gj.get("name"));
        Assert.Equal(2L, gj.get<long>("ver"));
        Assert.Equal(1.5, gj.get<double>("rate"));
        Assert.Null(gj.get<string>("none"));
        // get<T> gives the type's default when the key is missing: null for string, 0 for long.
        Assert.Equal(0L, gj.get<long>("none"));
        Assert.Equal("Tips", gj.str(12, "string"));
        // str returns "" when the id or the field is missing, but null when the field exists and
        // is not a string.
        Assert.Equal("", gj.str(13, "string"));
        Assert.Equal("", gj.str(12, "none"));
        Assert.Null(gj.str(12, "n"));
        // A JSON array root or invalid text leaves hasData false.
        Assert.False(new GameJson("[1, 2]").hasData);
        Assert.False(new GameJson("{ bad").hasData);
        // ToString prints one "key = value" line per entry, with null printed as nothing.
        Assert.Equal("a = \nb = 1\n", new GameJson("{ \"a\": null, \"b\": 1 }").ToString());
    }
}
