// Battle objects (gcObject and its subclasses, StageCtrl, PanCamera, EffectCtrl, CharCtrl) made from prefab files the
// test writes and driven from Lua through GameMain, as the game's scripts do.
using System.Collections.Generic;
using System.Linq;
using LuaInterface;
using mitevex;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    /// <summary>
    /// The root has gcChar and CharCtrl with explosion effects 7 and 8 (written as eff/e0007 and
    /// e0008 in Battle), an Animator whose wait, attack and cast clips last 1, 0.5 and 0.4 in the
    /// timing tests, a 64 by 100 box and a renderer; the shadow child has its own renderer.
    /// </summary>
    const string CharPrefab = ": gcChar, CharCtrl explodeEffectID=7 explode2EffectID=8, Animator clips=wait:1;attack:0.5;cast:0.4, "
        + "BoxCollider2D size=64,100, Renderer\nshadow: Renderer";
    /// <summary>
    /// Numbers the files Run writes, t/r0.lua, t/r1.lua and on, so no two calls share a file.
    /// </summary>
    int runs;

    /// <summary>Starts the game with G = GameMain, V = Vector3, add(s) to the Lua log and mk(x, align[, name]) making a char.</summary>
    void Battle()
    {
        // createChar with outlook 1 builds from chr/c001, as the 64 by 100 size checked later
        // shows; c001obj is what that char shoots.
        Prefab("chr/c001", CharPrefab);
        Prefab("chr/c001obj", ": Animation clip=fly:0.5");
        Prefab("chr/c002", ": gcChar, BoxCollider2D size=200,300");
        Prefab("eff/e0007", ": Renderer");
        Prefab("eff/e0008", ": Renderer");
        StartGame("G = luanet.import_type('GameMain')\nV = luanet.import_type('UnityEngine.Vector3')\nlog = {}\n"
            + "function add(s) log[#log + 1] = tostring(s) end\n"
            + "function mk(x, al, name) local c = G.createChar(1, V.__new(x, 0, 0)) c.align = al c.name = name or 'c' return c end\n"
            + "function gameInit() end");
    }

    /// <summary>
    /// Writes the code to a fresh file, runs it and gives back its first return value, or null when
    /// loadLua gives null; Lua numbers arrive as double, hence the casts at the callers.
    /// </summary>
    object Run(string code)
    {
        var f = "t/r" + runs++ + ".lua";
        Lua(f, code);
        var r = LuaUnity.loadLua(f);
        return r == null ? null : r[0];
    }

    T Get<T>(string name) { return (T)LuaUnity.l[name]; }

    List<string> LuaLog() { return ((LuaTable)LuaUnity.l["log"]).Values.Cast<string>().ToList(); }

    /// <summary>
    /// Joins names in list order; sorting is for the target types whose order the tests leave open.
    /// </summary>
    static string Names(BetterList<gcChar> l, bool sort = false)
    {
        var names = Enumerable.Range(0, l.size).Select(i => l[i].name);
        return string.Join(",", sort ? names.OrderBy(n => n) : names);
    }

    [Fact]
    public void CreatesEveryKindOfObject()
    {
        Battle();
        Prefab("chr/c003", ": Renderer");
        Prefab("chr/c004", "_icon: UISprite, mitevex.ucSprite");
        Prefab("atlas/0/at_Core", ": UIAtlas sprites=00005:32x32");
        Run("c = G.createChar(1, V.__new(100, 3, 0)) h = G.createHero(1, V.__new(50, 2, 0)) h2 = G.createHero(1, c.gameObject)\n"
            + "k = G.createCastle(2, V.__new(-500, 0, 0), nil) o = G.createObj(3, V.__new(5, 6, 7)) b = G.createBubble(4, V.__new(1, 2, 0))\n"
            + "c.flip = true a = G.createAttObj(1, c, true) l = G.createCollider(V.__new(30, 0, 0))");
        var c = Get<gcChar>("c");
        Assert.Equal((1, GameMain.OBJCLASS_CHAR_NPC, 1), (c.id, c.objClass, c.outlook));
        // y 3 gives the transform z 300, as it does again after moveTo(-5000, 3) in
        // CharStopsAtTheCastleLimit.
        Assert.Equal(new Vector3(100, 3, 300), c.transform.localPosition);
        Assert.Same(GameMain.spawnParent.transform, c.transform.parent);
        // The collider's height becomes 300 while size keeps the prefab's 64 by 100; the shadow is
        // drawn 50 below the char's order of 1000.
        Assert.Equal(new Vector2(64, 300), c.GetComponent<BoxCollider2D>().size);
        Assert.Equal(new Vector3(64, 100, 0), c.size);
        Assert.Equal(950, c.transform.Find("shadow").renderer.sortingOrder);
        Assert.Equal(1000, c.renderer.sortingOrder);
        Assert.Equal(GameMain.OBJCLASS_CHAR_HERO, Get<gcHero>("h").objClass);
        Assert.Same(c.transform, Get<gcHero>("h2").transform.parent);
        Assert.Equal(GameMain.OBJCLASS_CHAR_CASTLE, Get<gcChar>("k").objClass);
        var o = Get<gcObject>("o");
        Assert.Equal((GameMain.OBJCLASS_OBJ, new Vector3(5, 6, 7)), (o.objClass, o.pos));
        var a = Get<gcAttObj>("a");
        Assert.Same(c.transform.parent, a.transform.parent);
        // The attack object takes its owner's x, plane 1000 and the flip set just before it was
        // made.
        Assert.Equal((100f, 1000, true), (a.x, a.plane, a.flip));
        Assert.True(a.GetComponent<Rigidbody2D>().isKinematic && a.GetComponent<BoxCollider2D>().isTrigger);
        var l = Get<gcObject>("l");
        Assert.Equal(("gcCollider", new Vector2(21, 800), 30f), (l.name, l.GetComponent<BoxCollider2D>().size, l.x));
        Host.Frame();
        var b = Get<gcBubble>("b");
        Assert.Equal(GameMain.OBJCLASS_OBJ_BUBBLE, b.objClass);
        // Letters are isChar, isNpc, isHero and isCastle: a castle counts as a char but not an
        // npc, and plain objects and bubbles are none of these.
        Assert.Equal("CN-- C-H- C--K ---- ----", Run("local s = {} for _, x in ipairs({c, h, k, o, b}) do s[#s + 1] = (G.isChar(x) and 'C' or '-')"
            + " .. (G.isNpc(x) and 'N' or '-') .. (G.isHero(x) and 'H' or '-') .. (G.isCastle(x) and 'K' or '-') end return table.concat(s, ' ')"));
        Assert.Same(b.transform.Find("_icon").GetComponent<ucSprite>(), b.mSprite);
        Run("b.icon = 5");
        Assert.Equal("00005", b.mSprite.GetComponent<UISprite>().spriteName);
    }

    [Fact]
    public void LuaHandlersGetOwnerFromAndArgs()
    {
        Battle();
        Run("c = mk(0, 1, 'c') e = mk(50, 2, 'e')\n"
            + "c:reg(7, function(owner, from, args) add(owner.name .. ' ' .. from.name .. ' ' .. args[0] .. args.Length) end)\n"
            + "c:reg(7, function(owner) add('second') end)\nc:trigger(7, e, 'x', 2)\ne.triggerOwner = c\ne:trigger(7, c, 'y')");
        // Handlers run in the order registered, and args is an array indexed from 0 with Length; e
        // has no handlers, but with triggerOwner set its trigger reached c's, passing e as owner.
        Assert.Equal(new[] { "c e x2", "second", "e c y1", "second" }, LuaLog());
        // An error in a handler called straight from Lua comes back through trigger as a
        // LuaScriptException.
        Assert.Contains("boom", Assert.Throws<LuaScriptException>(() => Run("c:reg(8, function() error('boom') end) c:trigger(8, nil)")).Message);
        // Event 2 is the arrival after moveTo (10 px at 100 a second); its error arises in the
        // frame update and is logged instead of thrown.
        Run("c.speed = 100 c:reg(2, function() error('bang') end) c:moveTo(10, 0)");
        Host.Run(0.2f);
        Assert.True(Logged("bang"));
    }

    /// <summary>Stage s001 under UIRoot with castles h (-1200) and f (1200, facing -x); chars spawn under its spawn.</summary>
    StageCtrl Stage()
    {
        Prefab("scene/s001", ": StageCtrl\nbg: UISprite width=3000 height=720\nroad: UIWidget width=3000 height=100");
        Battle();
        // The castles at −1200 and 1200 fix the span that the ratio checks use.
        return (StageCtrl)Run("s = G.createStage(1, G.uiRoot) G.spawnParent = s.spawn\n"
            + "h = G.createCastle(2, V.__new(-1200, 0, 0), s.spawn) h.align = 1\n"
            + "f = G.createCastle(2, V.__new(1200, 0, 0), s.spawn) f.align = 2 f.flip = true\n"
            + "s:setup(G.stageCamera, h, f) return s");
    }

    [Fact]
    public void StageSetsCameraLimitsZoomAndRatios()
    {
        var s = Stage();
        Assert.Equal((GameMain.LAYER_STAGE, GameMain.LAYER_UI), (s.spawn.layer, s.spawnUI.layer));
        Assert.NotNull(s.spawnUI.GetComponent<ucPanel>());
        var pan = s.stageBgObj.GetComponent<PanCamera>();
        var cam = GameMain.stageCamera.GetComponent<Camera>();
        Assert.Same(pan, s.panCamera);
        Assert.Equal((new Vector2(-710, -5000), new Vector2(710, 5000)), (pan.limitLBottom, pan.limitRTop));
        Assert.Equal((1f, 2700f / 1280), (pan.MinOrthoSize, pan.MaxOrthoSize));
        Input.SetAxis("Mouse ScrollWheel", -0.5f);
        Host.Frame();
        // Scrolling out by 0.5 grows the size from 1 to 1.25, and the right limit falls from 710
        // to 550, 160 for that quarter of extra size.
        Assert.Equal((1.25f, 42.5f, 550f), (cam.orthographicSize, cam.transform.localPosition.y, pan.limitRTop.x));
        s.stageBgObj.SendMessage("OnDrag", new Vector2(-120, 0));
        Assert.Equal(250, cam.transform.localPosition.x, 3);
        // A second drag before any frame has run leaves x at 250.
        s.stageBgObj.SendMessage("OnDrag", new Vector2(-200, 0));
        Assert.Equal(250, cam.transform.localPosition.x, 3);
        Input.SetAxis("Mouse ScrollWheel", -10);
        Host.Frame();
        Input.SetAxis("Mouse ScrollWheel", 0);
        Assert.Equal((pan.MaxOrthoSize, 0f), (cam.orthographicSize, cam.transform.localPosition.x));
        // Two fingers at 100 and 1100 that each moved by d along x: apart (d > 0) zooms in, together zooms out, within the limits.
        foreach (var (d, size) in new[] { (50f, pan.MaxOrthoSize - 1), (400f, pan.MinOrthoSize), (-25f, 1.5f), (-500f, pan.MaxOrthoSize) }) {
            Input.SetTouches(new Touch { position = new Vector2(100, 300), deltaPosition = new Vector2(-d, 0), phase = TouchPhase.Moved },
                new Touch { position = new Vector2(1100, 300), deltaPosition = new Vector2(d, 0), phase = TouchPhase.Moved });
            Host.Frame();
            Assert.Equal(size, cam.orthographicSize, 3);
        }
        Input.SetTouches();
        s.enableCamera = false;
        s.stageBgObj.SendMessage("OnDrag", new Vector2(-120, 0));
        Assert.Equal(0, cam.transform.localPosition.x);
        Screen.SetResolution(960, 720, false);
        // The size is still MaxOrthoSize from the last touch step, which the expected y below is
        // built on.
        s.onZoom(cam, 0);
        Assert.Equal(30 + 200 * (2700f / 1280 - 1), cam.transform.localPosition.y, 3);
        // Ratios run over the castles' span: 0.25 gives −1200 + 0.25 × 2400 = −600, and x 600
        // gives 1800 / 2400 = 0.75.
        Assert.Equal(new Vector3(-600, 0, 0), s.getPosByRatioX(0.25f));
        Assert.Equal(0.75f, s.getRatioXByPos(600));
    }

    [Fact]
    public void CharStopsAtTheCastleLimit()
    {
        var s = Stage();
        // The target 2000 is cut to the foe castle at 1200, so the time returned is 1200 / 600 = 2
        // seconds, and the arrival handler fires between 1.9 and 2.1.
        var t = (double)Run("c = mk(0, 1) c.z = 40 c.speed = 600 c:reg(2, function(o) add('arrived ' .. o.x) end) return c:moveTo(2000, 0)");
        Assert.Equal(2, t, 3);
        Host.Run(1.9f);
        Assert.Empty(LuaLog());
        Host.Run(0.2f);
        Assert.Equal(new[] { "arrived 1200" }, LuaLog());
        Run("c:moveTo(-5000, 3)");
        Host.Run(5);
        var c = Get<gcChar>("c");
        // Going back the char stops at the home castle, −1200; the transform's y is y plus z (3 +
        // 40 = 43) and the shadow sits 40 below.
        Assert.Equal((new Vector3(-1200, 43, 300), new Vector3(0, -40, 0), false),
            (c.transform.localPosition, c.transform.Find("shadow").localPosition, c.moving));
        Object.DestroyImmediate(s.gameObject);
        // With the stage gone there is no limit: 300 px from −1200 to −1500 at 600 a second takes
        // 0.5; zero speed then returns 0 and starts no move.
        Assert.Equal(0.5, (double)Run("return c:moveTo(-1500, 3)"), 3);
        Assert.Equal(0.0, (double)Run("c.speed = 0 return c:moveTo(0, 0)"));
        Assert.False(c.moving);
    }

    [Fact]
    public void DetectionLooksAheadForTheOtherSide()
    {
        Battle();
        Run("c = mk(0, 1, 'c') e = mk(200, 2, 'e') e.flip = true b = mk(-200, 2, 'b') n = mk(100, 0, 'n')\n"
            + "function seen(o, d) local t = o:raycastEnemy(d) return t and t.name or '-' end");
        // c faces +x and finds e at 200 within 300 but not 150; flipped e looks to −x and finds c;
        // b, on e's side, finds c; n, align 0, finds nobody.
        Assert.Equal("e - c - c -", (string)Run("return table.concat({seen(c, 300), seen(c, 150), seen(e, 300), seen(e, 100), seen(b, 300), seen(n, 300)}, ' ')"));
        Run("w = G.createCollider(V.__new(-100, 0, 0)) w.align = 2 w.name = 'w'\n"
            + "c.flip = true c.atkDistance = 300 c:reg(4, function(o, t) add(t.name) end) c.enableUpdate = false");
        // With updates off nothing is detected, and once they are back incNoDetect still holds
        // detection off.
        Host.Run(0.3f);
        Run("c.enableUpdate = true c:incNoDetect()");
        Host.Run(0.3f);
        Assert.Empty(LuaLog());
        Run("c:decNoDetect()");
        Host.Run(0.15f);
        // With the count back to zero w is found, possibly several times, hence Distinct; one
        // decNoDetect too many throws.
        Assert.Equal(new[] { "w" }, LuaLog().Distinct());
        Assert.Throws<LuaScriptException>(() => Run("c:decNoDetect()"));
    }

    /// <summary>Home: castle H (-1000), npc a (-100), hero b (0); foe: castle F (1000), npc d (100), npc e (900).</summary>
    void Sides()
    {
        Battle();
        Run("H = G.createCastle(2, V.__new(-1000, 0, 0), nil) H.align = 1 H.name = 'H'\na = mk(-100, 1, 'a')\n"
            + "b = G.createHero(1, V.__new(0, 0, 0)) b.align = 1 b.name = 'b'\n"
            + "F = G.createCastle(2, V.__new(1000, 0, 0), nil) F.align = 2 F.name = 'F'\nd = mk(100, 2, 'd') e = mk(900, 2, 'e')");
    }

    [Theory]
    [InlineData(1, 0, 0, 1, "H,a,b,F,d,e")]
    [InlineData(2, 0, 0, 1, "H,a,b")]
    [InlineData(3, 0, 0, 1, "F,d,e")]
    [InlineData(4, -3000, 3000, 10, "a,b,d,e")]
    [InlineData(5, -200, 200, 10, "a,b")]
    [InlineData(6, -1000, 1000, 10, "d,e")]
    [InlineData(7, 0, 1900, 10, "H,a")]
    [InlineData(8, 0, 1900, 2, "F,d")]
    [InlineData(9, 0, 500, 5, "d")]
    public void CharsByTargetType(int type, int x1, int x2, int num, string names)
    {
        Sides();
        // Type 2 gives b's side, 3 the other and 1 both. For 7 to 9, x1 and x2 fit distances from
        // b rather than positions: at 0 to 1900 type 7 gives H and a, though both lie left of 0,
        // and num 2 gives F and d, not the two nearest d and e.
        var got = (BetterList<gcChar>)Run($"return G.getCharsByType({type}, {x1}, {x2}, {num}, b)");
        Assert.Equal(names, Names(got, type >= 4 && type <= 6));
    }

    [Fact]
    public void NearestEnemyIsSearchedInTheFacingDirection()
    {
        Sides();
        gcChar b = Get<gcChar>("b"), d = Get<gcChar>("d");
        // b, facing +x, finds d at 100, and d facing +x has no home char ahead; flipped, b has no
        // foe at −x and d finds b, the nearer of b and a.
        Assert.Same(d, GameMain.getNearestEnemy(b));
        Assert.Null(GameMain.getNearestEnemy(d));
        b.flip = d.flip = true;
        Assert.Null(GameMain.getNearestEnemy(b));
        Assert.Same(b, GameMain.getNearestEnemy(d));
    }

    [Fact]
    public void CharsByRangeAndCharNum()
    {
        Sides();
        Run("n = mk(50, 0, 'n') z = mk(60, 2, 'z') z.gameObject:SetActive(false) b.skill = 3");
        // The first argument acts as a side mask: 3 takes sides 1 and 2, leaving out n (align 0);
        // inactive z is left out too.
        Assert.Equal("a,b,d", Names(GameMain.getCharsByRange(3, GameMain.OBJCLASSMASK_CHAR_NOCASTLE, -500, 500, 10)));
        // Passing e puts it first though its x 900 lies outside −500 to 500, with a filling the
        // second place of num 2; num 0 gives nothing at all.
        Assert.Equal("e,a", Names(GameMain.getCharsByRange(3, GameMain.OBJCLASSMASK_CHAR, -500, 500, 2, Get<gcChar>("e"))));
        Assert.Equal("", Names(GameMain.getCharsByRange(3, GameMain.OBJCLASSMASK_CHAR, -500, 500, 0, Get<gcChar>("e"))));
        Assert.Equal("H,F", Names(GameMain.getCharsByRange(0xFFFF, GameMain.OBJCLASS_CHAR_CASTLE, -5000, 5000, 10)));
        // Six: both castles and a, b, d, e, without n or inactive z; side 2 without castles has
        // only d and e.
        Assert.Equal(6, GameMain.getCharNum(3, GameMain.OBJCLASSMASK_CHAR));
        Assert.Equal(2, GameMain.getCharNum(2, GameMain.OBJCLASSMASK_CHAR_NOCASTLE));
        Assert.Equal(1, GameMain.getCharNum(3, GameMain.OBJCLASSMASK_CHAR, 1));
        Assert.Equal(0, GameMain.getCharNum(3, GameMain.OBJCLASSMASK_CHAR, 2));
    }

    /// <summary>Attacker c (home, 0) and e2 (150), e1 (100), e3 (400) (foe) and ally f (120), each logging eBeAttack.</summary>
    gcChar Fight(int hitNum = 2)
    {
        Battle();
        // hitNum sets how many foes one attack hits; the detect handler logs only the first
        // detection.
        return (gcChar)Run("c = mk(0, 1, 'c') c.atkDistance = 300 c.atkRange = 200 c.hitNum = " + hitNum + "\n"
            + "c:reg(4, function(o, t) if not seen then seen = true add('detect ' .. t.name) end end)\n"
            + "e2 = mk(150, 2, 'e2') e1 = mk(100, 2, 'e1') e3 = mk(400, 2, 'e3') f = mk(120, 1, 'f')\n"
            + "for i, o in ipairs({e1, e2, e3, f}) do\n"
            + "o:reg(5, function(o, from) add(o.name .. ' hit by ' .. from.name) end) end return c");
    }

    GameObject[] Effects(string name) { return GameMain.spawnParent.GetComponentsInChildren<Transform>().Where(t => t.name == name).Select(t => t.gameObject).ToArray(); }

    [Fact]
    public void AttackHitsTheNearestEnemiesInRangeWithAnExplosion()
    {
        var c = Fight();
        // Within 0.2 s c detects e1, the nearest foe at 100, though e2 was made first.
        Host.Run(0.2f);
        Assert.Equal(new[] { "detect e1" }, LuaLog());
        c.transform.localScale = new Vector3(2, 2, 1);
        c.SendMessage("Attack");
        // The attack hits the two nearest foes, e1 then e2; e3 at 400 and ally f are not hit.
        Assert.Equal(new[] { "detect e1", "e1 hit by c", "e2 hit by c" }, LuaLog());
        var eff = Effects("e0007").Single();
        // The explosion sits at e1, takes c's scale and draws one above c's plane of 1000.
        Assert.Equal((new Vector3(100, 0, 0), new Vector3(2, 2, 1), 1001), (eff.transform.localPosition, eff.transform.localScale, eff.GetComponent<Renderer>().sortingOrder));
    }

    [Fact]
    public void ShotFliesToTheTargetThenHitsAroundIt()
    {
        var c = Fight();
        Host.Run(0.2f);
        c.SendMessage("ShootAttObj", 1);
        var shot = Effects("c001obj").Single().GetComponent<gcAttObj>();
        Assert.Equal(10, shot.animation["fly"].speed, 3);
        Host.Run(0.1f);
        // By 0.1 s the shot has landed, done the same two hits with the explosion at e1, and been
        // destroyed.
        Assert.Equal(new[] { "detect e1", "e1 hit by c", "e2 hit by c" }, LuaLog());
        Assert.False(shot);
        Assert.Equal(new Vector3(100, 0, 0), Effects("e0007").Single().transform.localPosition);
        // the colliding one crosses c, e1, ally f and e2: eCollide once for each foe
        Run("c:incNoDetect() c:shootAttObjTarget(1000, 1, e3) a = G.createAttObj(1, c, true) a:reg(3, function(o, t) add('collide ' .. t.name) end)\n"
            + "a:shoot(1000, 300, a.y, function(o) add('landed ' .. o.x) end)");
        // incNoDetect stops c detecting again; a lands at x 300 and is destroyed, and only then
        // does the shot aimed at e3 (at 400) hit.
        Host.Run(0.5f);
        Assert.Equal(new[] { "detect e1", "e1 hit by c", "e2 hit by c", "collide e1", "collide e2", "landed 300", "e3 hit by c" }, LuaLog());
        Assert.False(Get<gcAttObj>("a"));
    }

    [Theory]
    [InlineData("ThrowAttObj", 1, 1200)]
    [InlineData("Shoot", 0f, 2000)]
    [InlineData("Throw", -1f, 1200)]
    [InlineData("Shoot", 500f, 500)]
    public void CharCtrlAnimationEventsShoot(string evt, object arg, float speed)
    {
        var c = Fight();
        // Shoot with 0 uses 2000 and with 500 uses 500; both throw events use 1200.
        c.SendMessage(evt, arg);
        Assert.Equal(speed, Effects("c001obj").Single().GetComponent<gcAttObj>().speed);
    }

    [Fact]
    public void CastHandsTheHitToLuaOnce()
    {
        var c = Fight();
        Host.Run(0.2f);
        // After anmCast the next Attack hands the hit to the Lua callback and plays explosion 8 at
        // e1 instead of hitting, and the one after hits as usual.
        Run("c:anmCast(function(ch) add('cast ' .. ch.name) end)");
        Assert.Equal(gcChar.anmNameHash("cast"), c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash);
        c.SendMessage("Attack");
        Assert.Equal(new[] { "detect e1", "cast c" }, LuaLog());
        Assert.Equal(new Vector3(100, 0, 0), Effects("e0008").Single().transform.localPosition);
        c.SendMessage("Attack");
        Assert.Equal(new[] { "detect e1", "cast c", "e1 hit by c", "e2 hit by c" }, LuaLog());
        // A shot made after another anmCast also ends in the callback and a second explosion 8
        // once it lands.
        Run("c:anmCast(function(ch) add('cast shot') end)");
        c.SendMessage("ShootAttObj", 1);
        Host.Run(0.1f);
        Assert.Equal("cast shot", LuaLog().Last());
        Assert.Equal(2, Effects("e0008").Length);
    }

    [Fact]
    public void AnimationCallbackRunsAfterTheClip()
    {
        Battle();
        Run("c = mk(0, 1, 'c') c:anmPlay('attack', function(ch) add('attack ' .. ch.name) end)");
        Host.Run(0.3f);
        Run("c:anmAttack(function() add('again') end)");
        Host.Run(0.2f);
        // The callback comes between 0.5 and 0.6 s after the clip began, and the one passed to
        // anmAttack while the clip ran is never called.
        Assert.Empty(LuaLog());
        Host.Run(0.1f);
        Assert.Equal(new[] { "attack c" }, LuaLog());
        // The prefab has no hurt clip; neither callback runs within 1.5 s and the zero-length
        // message is logged.
        Run("c:anmWait(function() add('wait') end) c:anmHurt(function() add('hurt') end)");
        Host.Run(1.5f);
        Assert.Equal(new[] { "attack c" }, LuaLog());
        Assert.True(Logged("waitAnimationRoutine clips length is 0!"));
        Run("c:anmRun() c:anmAttack(function() add('cached') end)");
        Host.Run(0.52f);
        Assert.Equal("cached", LuaLog().Last());
        // The callback restarts the attack each time; three seconds give five rounds, not six, as
        // each round takes a little over the 0.5 s clip.
        Run("log = {} function loop(ch) add('loop') ch:anmAttack(loop) end c:anmAttack(loop)");
        Host.Run(3f);
        Assert.Equal(5, LuaLog().Count);
    }

    [Fact]
    public void HpBarBubbleAndArrowFollowTheChar()
    {
        Battle();
        Prefab("ui/uuBar_hp", ": UISlider, mitevex.ucBar");
        Prefab("ui/uuLabel_bubble", ": UILabel depth=3, mitevex.ucLabel");
        Run("c = mk(0, 1, 'c') c.maxHp = 100 c.hp = 50 c.flip = true bar = c:attachHpBar() lb = c:attachMsgBubble('hi') ar = c:attachArrow()\n"
            + "c.hp = 25 lb.visible = false c:attachMsgBubble('bye')");
        var c = Get<gcChar>("c");
        var bar = Get<ucBar>("bar");
        Assert.Same(bar, c.attachHpBar());
        // Set after attaching, hp 25 of 100 shows as 0.25, the flip mirrors the bar's x scale, and
        // a second attachHpBar returns the same bar.
        Assert.Equal((0.25f, new Vector3(-1, 1, 1), new Vector3(0, 120, 0)), (bar.value, bar.transform.localScale, bar.transform.localPosition));
        Assert.Equal(GameMain.PLANE_HPBAR, bar.transform.parent.GetComponent<UIPanel>().sortingOrder);
        Assert.Same(c.transform, bar.transform.parent.parent);
        // hp above maxHp raises maxHp to match, so the bar fills.
        c.hp = 200;
        Assert.Equal((200, 1f), (c.maxHp, bar.value));
        var lb = Get<ucLabel>("lb");
        // The second bubble reuses the label, shows it again with the new text and lifts its depth
        // from the prefab's 3 to 13.
        Assert.Equal(("bye", true, 13, -1f, 250f), (lb.text, lb.visible, lb.GetComponent<UILabel>().depth, lb.transform.localScale.x, lb.y));
        Assert.Equal(GameMain.PLANE_BUBBLE, lb.transform.parent.GetComponent<UIPanel>().depth);
        var ar = Get<ucPanel>("ar");
        Assert.Equal(("arrowPanel", GameMain.PLANE_ARROW, -1f), (ar.name, ar.GetComponent<UIPanel>().sortingOrder, ar.transform.localScale.x));
        Assert.Same(ar, c.attachArrow());
    }

    [Fact]
    public void EffectsTakeTheirOrderSoundLockAndLifetime()
    {
        Battle();
        // e0001 has a lock box, particles and a renderer, plays sound 3 and stays 0.2 s after its
        // 0.5 s clip; e0002 goes to the char's top and stays no longer than its 1 s clip.
        Prefab("eff/e0001", ": EffectCtrl isLock=true soundID=3 stayTime=0.2, Animation clip=boom:0.5\nlock: BoxCollider\np: ParticleSystem\ns: Renderer");
        Prefab("eff/e0002", ": EffectCtrl positionOnChar=Top stayTime=0 isDestroy=true, Animation clip=a:1");
        Resource("audio/sound/0003.ogg", "");
        var panel = new GameObject("pn");
        panel.AddComponent<UIPanel>().sortingOrder = 50;
        panel.transform.parent = GameMain.spawnParentUI.transform;
        var inPanel = GameMain.playEffectUI(7, utils.addChild(panel));
        // An effect inside a panel of order 50 is drawn at 51, one above it.
        Assert.Equal(51, inPanel.GetComponent<Renderer>().sortingOrder);
        Run("c = mk(0, 1, 'c') c.plane = 3000 e = G.playEffect(1, c.gameObject, V.__new(0, 10, 0)) u = G.playEffectUI(1)\n"
            + "t = G.playEffect(2, c.gameObject, V.__new(5, 5, 0)) n = G.playEffect(0)");
        GameObject e = Get<GameObject>("e"), u = Get<GameObject>("u"), t = Get<GameObject>("t");
        var lockBox = e.transform.Find("lock").GetComponent<BoxCollider>();
        // The lock box stays off until the first frame; playEffect(0) gives nil, as no effect 0
        // was written.
        Assert.False(lockBox.enabled);
        Assert.Null(LuaUnity.l["n"]);
        Host.Frame();
        Assert.True(lockBox.enabled);
        Assert.Equal((3001, 3001, true), (e.transform.Find("s").renderer.sortingOrder, e.transform.Find("p").renderer.sortingOrder,
            e.transform.Find("p").GetComponent<ParticleSystem>().isPlaying));
        Assert.Equal(new Vector3(0, 10, 0), e.transform.localPosition);
        Assert.Equal(GameMain.PLANE_EFFECT, u.GetComponent<EffectCtrl>().plane);
        Assert.True(e.GetComponent<AudioSource>().isPlaying);
        Assert.Equal("0003", e.GetComponent<AudioSource>().clip.name);
        // positionOnChar Top drops the (5, 5) offset given and puts t at (0, 120).
        Assert.Equal(new Vector3(0, 120, 0), t.transform.localPosition);
        // e lasts its clip plus stay, 0.5 + 0.2 = 0.7 s, so it is alive at 0.6 and gone at 0.8; t
        // lasts its 1 s clip, present at 0.8 and gone at 1.1.
        Host.Run(0.6f);
        Assert.True(e && lockBox.enabled);
        Host.Run(0.2f);
        Assert.False(e);
        Assert.True(t);
        Host.Run(0.3f);
        Assert.False(t);
    }
}
