// Services: GameHttp and the error report against the server stand-in; billing, Facebook and the web view as the
// game's Lua calls them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Facebook.MiniJSON;
using LuaInterface;
using mitevex;
using UnityEngine;
using Xunit;

public class ServiceTests : GameTest
{
    // Lua callbacks append their arguments to `got`; the game is started with these globals.
    const string Globals = "billing = luanet.import_type('mitevex.billing')\nfb = luanet.import_type('mitevex.fb')\n"
        + "gm = luanet.import_type('GameMain')\ngot = {}\nfunction cb(a, b, c) got[#got + 1] = { a = a, b = b, c = c } end\n"
        + "function gameInit() end\nfunction gameUpdate() end";

    /// <summary>
    /// Runs a Lua chunk in the game's state and requires a return of 0, which lua_dostring uses for
    /// success. Any Lua error fails the test at this call.
    /// </summary>
    static void Do(string code) { Assert.Equal(0, LuaDLL.lua_dostring(LuaUnity.l.L, code)); }

    /// <summary>
    /// Returns the entries of got in the order of its Values. Each entry holds the callback's a, b
    /// and c.
    /// </summary>
    static List<LuaTable> Got() { return ((LuaTable)LuaUnity.l["got"]).Values.Cast<LuaTable>().ToList(); }

    [Fact]
    public void GameHttpSendPostsClassMethodAndJsonArgs()
    {
        var server = Server();
        Write("server/Shop.json", "{\"gold\":5}");
        string answer = null;
        // send posts the fields a = class, m = method and args = the Hashtable as JSON. The reply
        // body here is the content of server/Shop.json.
        new GameHttp(server.Url, new GameObject("net")).send("Shop", "buy", new Hashtable { { "id", 7 }, { "name", "gem" } },
            www => answer = www.text);
        // RunUntil drives frames until the reply arrives, giving up after 10 seconds.
        Assert.True(Host.RunUntil(() => answer != null, 10));
        Assert.Equal("{\"gold\":5}", answer);
        var f = Assert.Single(server.Requests).fields;
        Assert.Equal(("Shop", "buy"), (f["a"], f["m"]));
        var args = (Dictionary<string, object>)Json.Deserialize(f["args"]);
        // MiniJSON reads whole numbers as long, so id comes back as 7L rather than 7.
        Assert.Equal(7L, args["id"]);
        Assert.Equal("gem", args["name"]);
    }

    [Fact]
    public void ErrorsReachTheServerOncePerIntervalWithTheAccountLine()
    {
        // The last report time is static and tick restarts with each test: it is put back to its start value.
        typeof(GameMain).GetField("gLastErrorReport", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
        var server = Server();
        StartGame(Globals);
        // Keeps only requests whose a field is ErrorReport. GetValueOrDefault gives null when a
        // request has no a field.
        List<Dictionary<string, string>> reports() {
            return server.Requests.Where(r => r.fields.GetValueOrDefault("a") == "ErrorReport").Select(r => r.fields).ToList();
        }

        // Two errors and a warning logged in one interval yield a single report, carrying only the
        // first error, boom. The extra second checks that no second report follows.
        Debug.LogError("boom");
        Debug.LogError("again");
        Debug.LogWarning("careful");
        Assert.True(Host.RunUntil(() => reports().Count == 1, 10));
        Host.Run(1);
        var f = Assert.Single(reports());
        Assert.Equal("clientError", f["m"]);
        // Without ll, the account part reads "unknown account" and playLv reads "n/a".
        Assert.StartsWith("profile:1, version:1.0.1, unknown account, playLv:n/a\nboom\nTraceback:", f["msg"]);

        // After 60 s the interval has passed. The warning still sends nothing, while the next
        // error's report takes devID, accID and playLv from ll.account and ll.play.
        Host.Run(60);
        Debug.LogWarning("careful");
        Do("ll = { account = { devID = 'dev9', id = 42 }, play = { lv = '12' } }");
        Debug.LogError("later");
        Assert.True(Host.RunUntil(() => reports().Count == 2, 10));
        Assert.StartsWith("profile:1, version:1.0.1, devID:dev9, accID:42, playLv:12\nlater\n", reports()[1]["msg"]);
    }

    [Fact]
    public void BillingAnswersLuaUnpaidUntilTheTestGrants()
    {
        var gm = StartGame(Globals);
        // reset clears billing state left by earlier tests. Two queries issued back to back make
        // the second answer at once with "already running!(query)".
        billing.reset();
        Do("billing.query({ 'gem.shop10', 'gem.pack' }, cb) billing.queryByNames('gem.x', cb)");
        Assert.Equal("already running!(query)", Got()[0]["a"]);
        // On the next frame, the first query answers with no error, no purchases and the SKUs in
        // request order.
        Host.Frame();
        var skus = (List<GoogleSkuInfo>)Got()[1]["c"];
        Assert.Null(Got()[1]["a"]);
        Assert.Empty((List<GooglePurchase>)Got()[1]["b"]);
        Assert.Equal(new[] { "gem.shop10", "gem.pack" }, skus.Select(s => s.productId));

        Do("billing.purchase('gem.shop10', 'p1', cb)");
        Host.Frame();
        // Before a grant, a purchase answers with an error prefixed by 1#.
        Assert.Equal("1#purchase not paid: gem.shop10", Got()[2]["a"]);

        // After testGrant, the purchase echoes p1 as developerPayload. The first consume returns
        // the purchase, and the second reports that the item is not owned.
        GoogleIAB.testGrant("gem.shop10");
        Do("billing.purchase('gem.shop10', 'p1', cb)");
        Host.Frame();
        Assert.Equal("p1", ((GooglePurchase)Got()[3]["b"]).developerPayload);
        Do("billing.consume('gem.shop10', cb)");
        Host.Frame();
        Do("billing.consume('gem.shop10', cb)");
        Host.Frame();
        Assert.Equal("gem.shop10", ((GooglePurchase)Got()[4]["b"]).productId);
        Assert.Equal("item not owned: gem.shop10", Got()[5]["a"]);

        // Once GameMain is gone, the purchase callback never runs, so the count stays at 6 and an
        // initialisation error is logged.
        Object.DestroyImmediate(gm.gameObject);
        Do("billing.purchase('gem.shop10', 'p2', cb)");
        Host.Frame();
        Assert.Equal(6, Got().Count);
        Assert.True(Logged("mitevex.billing not initialized!"));
    }

    [Fact]
    public void FacebookSignsInLoadsCachedPicturesAndSendsRequests()
    {
        var gm = StartGame(Globals);
        Assert.True(gm.isInited(GameMain.INITFLAG_FBINIT));
        // Logging out first makes fb.login go through sign-in again. The callback gets true and
        // the current user id.
        FB.Logout();
        Do("fb.login(cb)");
        Assert.Equal((true, FB.UserId), ((bool)Got()[0]["a"], (string)Got()[0]["b"]));

        Do("fb.getPic('u7', cb, 50, 50)");
        // The first getPic for u7 answers on a later frame with a Texture2D.
        Assert.True(Host.RunUntil(() => Got().Count == 2, 10));
        Assert.Equal(true, Got()[1]["a"]);
        Assert.IsType<Texture2D>(Got()[1]["b"]);
        // A repeat call answers at once from the cache.
        Do("fb.getPic('u7', cb, 50, 50)");
        Assert.IsType<Texture2D>(Got()[2]["b"]);
        // After 6 s the cached picture is no longer used, so the next call answers only on later
        // frames.
        Host.Run(6);
        Do("fb.getPic('u7', cb, 50, 50)");
        Assert.Equal(3, Got().Count);
        Assert.True(Host.RunUntil(() => Got().Count == 4, 10));

        // Without filters, the request uses app_non_users. With an empty filters string and no
        // other fields, the log line has empty parts and the message "Select Friends:". Both calls
        // answer false.
        Do("fb.friendSelector({ title = 'Hi', msg = 'Join us', excludeIDs = 'a,b', maxnum = '2' }, cb)");
        Assert.Equal(false, Got()[4]["a"]);
        Assert.True(Logged("FB.AppRequest: Hi: Join us, filters [\"app_non_users\"], exclude a,b, max 2"));
        Do("fb.friendSelector({ filters = '' }, cb)");
        Assert.Equal(false, Got()[5]["a"]);
        Assert.True(Logged("FB.AppRequest: : Select Friends:, filters , exclude , max "));

        FB.Logout();
        typeof(FB).GetProperty("IsInitialized").SetValue(null, false); // FB.Login then answers an error
        Do("fb.login(cb)");
        // With initialisation cleared, the callback's first argument is false.
        Assert.Equal(false, Got()[6]["a"]);
    }

    [Fact]
    public void WebViewReportsLoadErrorAndCloseToLua()
    {
        var server = Server();
        Write("server/page.html", "<p>hi</p>");
        StartGame(Globals);
        // open joins server.Url with the page name and asks for a toolbar. The three Lua handlers
        // report through cb as load, close and "error " plus the message.
        Do("function onLoad() cb('load') end function onClose() cb('close') end function onError(m) cb('error ' .. m) end\n"
            + "function open(p) gm.web:open('" + server.Url + "' .. p, { toolbar = true }, onLoad, onClose, onError) end");
        string[] got() { return Got().Select(t => (string)t["a"]).ToArray(); }

        LuaUnity.callLua("open", "page.html");
        Assert.True(Host.RunUntil(() => got().Length == 1, 10));
        // After the load, GameMain.web.view is visible with its toolbar shown, and show toggles
        // its visibility.
        var view = GameMain.web.view;
        Assert.True(view.visible && view.toolBarShown);
        GameMain.web.show(false);
        Assert.False(view.visible);
        GameMain.web.show(true);
        Assert.True(view.visible);

        // A page the server lacks reports once as "error 404 Not Found" and never as a load. The
        // extra second checks that nothing else arrives.
        LuaUnity.callLua("open", "missing.html");
        Assert.True(Host.RunUntil(() => got().Length == 2, 10));
        Host.Run(1);
        Assert.Equal(new[] { "load", "error 404 Not Found" }, got());

        // Closing reports close on the next frame and destroys the view. Unity's overloaded ==
        // makes the destroyed view compare equal to null.
        view.RequestClose();
        Host.Frame();
        Assert.Equal(new[] { "load", "error 404 Not Found", "close" }, got());
        Assert.True(view == null && GameMain.web.view == null);
    }
}
