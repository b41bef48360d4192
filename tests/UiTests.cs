// UI controls (mitevex.uc*): events handed to Lua, child lookup, timers, strings, pictures, the value controls and
// tweens, each made from a prefab file the test writes (ui/uuT) and driven through Lua as the game does.
using System.Collections.Generic;
using System.Linq;
using mitevex;
using UnityEngine;
using Xunit;

public abstract class UiTest : GameTest
{
    /// <summary>Starts the game; gameInit makes prefab ui/uuT under UIRoot as `c`, then runs lua.</summary>
    protected T Ui<T>(string prefab, string lua = "", string globals = "") where T : ucBase
    {
        // The prefab is written before StartGame, so gameInit's createUI('uuT') can load it.
        // globals run before gameInit, and lua runs inside it once c exists.
        Prefab("ui/uuT", prefab);
        StartGame("W = luanet.import_type('mitevex.LuaWin')\nlog = {}\nfunction add(s) log[#log + 1] = tostring(s) end\n"
            + globals + "\nfunction gameInit() c = W.createUI('uuT', nil)\n" + lua + "\nend");
        // Returns the Lua global c cast to T. A prefab whose control is not a T fails here with an
        // InvalidCastException.
        return (T)LuaUnity.l["c"];
    }

    protected List<string> LuaLog()
    {
        var l = LuaUnity.l["log"] as LuaInterface.LuaTable;
        // add stores tostring results, so every entry casts to string. The as cast gives null, and
        // then a NullReferenceException, if log is not a table.
        return l.Values.Cast<object>().Select(v => (string)v).ToList();
    }

    /// <summary>An instance of the prefab made by the engine alone (for parts that Lua does not drive).</summary>
    protected GameObject Spawn(string prefab)
    {
        Prefab("ui/uuT", prefab);
        // The ui/uuT prefab is instantiated without Lua or UIRoot, so only its own components act
        // on it.
        return (GameObject)Object.Instantiate(Resources.Load("ui/uuT"));
    }
}

public class UiTests : UiTest
{
    [Fact]
    public void EventsReachLuaWithTheControlFirst()
    {
        // The ids map to events as follows: 0 click, with the extra arguments x and y after the
        // control; 4 press; 1 submit; 8 drop; 7 drag; 20 drag start; and 19 drag end, which
        // receives the hovered control.
        var c = Ui<ucSprite>(": UISprite, BoxCollider, mitevex.ucSprite\nd: UISprite, mitevex.ucSprite",
            "c:addEvent(0, function(u, a, b) add('click ' .. u.objName .. ' ' .. a .. b) end, 'x', 'y')\n"
            + "c:addEvent(4, function(u, p) add('press ' .. tostring(p)) end)\n"
            + "c:addEvent(1, function(u) add('submit') end)\n"
            + "c:addEvent(8, function(u, d) add('drop ' .. d.name) end)\n"
            + "c:addEvent(7, function(u, d) add('drag ' .. d.x) end)\n"
            + "c:addEvent(20, function(u) add('start ' .. u.objName) end)\n"
            + "c:addEvent(19, function(u, h) add('end ' .. h.objName) end)");
        c.sendEvent(ucBase.evtClick);
        c.gameObject.SendMessage("OnPress", true);
        c.gameObject.SendMessage("OnSubmit");
        c.gameObject.SendMessage("OnDrop", c.getObj("d"));
        c.gameObject.SendMessage("OnDrag", new Vector2(5, 0));
        c.gameObject.SendMessage("OnDragStart");
        UICamera.hoveredObject = c.getObj("d");
        c.gameObject.SendMessage("OnDragEnd");
        Assert.Equal(new[] { "click uuT xy", "press true", "submit", "drop d", "drag 5", "start uuT", "end d" }, LuaLog());

        // resetEvent replaces the click handler with arguments 1 and 2 and also drops the other
        // handlers. The click logs again12, the press now reports "not found", and the log grows
        // by one line only.
        LuaUnity.doString("c:resetEvent(0, function(u, a, b) add('again' .. a .. b) end, 1, 2) c:sendEvent(0) c:sendEvent(4)");
        Assert.Equal("again12", LuaLog().Last());
        Assert.Equal(8, LuaLog().Count);
        Assert.True(Logged("sendEvent evt not found: 4"));
    }

    [Fact]
    public void ChildLookupAndDup()
    {
        // get('n') logs and gives nil because n has no ucBase. getObj('zz', false) gives nil
        // without logging. dup('a2') adds a sibling with its own b, and dup() on a/b returns a
        // copy under a.
        var c = Ui<ucBase>(": UIWidget, mitevex.ucBase\na: UISprite, mitevex.ucSprite\na/b: UILabel, mitevex.ucLabel\nn: UIWidget",
            "c:collectChild()\nadd(c:get('a/b').objName)\nadd(c:get('n'))\nd = c:get('a'):dup('a2')\n"
            + "add(c:get('a/b'):dup().parent.objName)\nadd(c:getObj('zz', false))");
        Assert.Equal(new[] { "b", "nil", "a", "nil" }, LuaLog());
        Assert.True(Logged("component ucBase not found in uuT, name: n"));
        Assert.False(Logged("zz"));
        var d = (ucSprite)LuaUnity.l["d"];
        Assert.Same(d, c.child(2));
        Assert.NotSame(c.get("a").getObj("b"), d.getObj("b"));
        // After DestroyImmediate, the lookup with logging off returns null.
        Object.DestroyImmediate(c.getObj("a"));
        Assert.Null(c.getObj("a", false));
    }

    [Fact]
    public void RegUpdateRepeatsUntilLuaSaysFalseAndRegTickFiresOnce()
    {
        // The update runs at once when registered, so n = 1, then every 0.2 s while it returns
        // true, stopping at n = 3. The tick fires once after 0.5 s. Lua numbers come back as
        // double.
        var c = Ui<ucBase>(": UIWidget, mitevex.ucBase\nh: UIWidget .active=false, mitevex.ucBase",
            "n = 0\nt = 0\nc:regUpdate(0.2, function(dt) n = n + 1 return n < 3 end)\n"
            + "c:regTick(0.5, function() t = t + 1 end)\nc:get('h'):regUpdate(0.2, function() n = 100 end)");
        Assert.Equal(1.0, LuaUnity.l["n"]);
        Host.Run(0.3f);
        Assert.Equal(2.0, LuaUnity.l["n"]);
        Assert.Equal(0.0, LuaUnity.l["t"]);
        Host.Run(1.5f);
        Assert.Equal(3.0, LuaUnity.l["n"]);
        Assert.Equal(1.0, LuaUnity.l["t"]);
        // The inactive h refuses its update and logs, so n never becomes 100.
        Assert.True(Logged("regUpdate() called, but object is not active, obj: h"));
    }

    [Fact]
    public void StrIdTextComesFromLuaThroughLangStr()
    {
        // gd.str resolves each strId. With bCurrencies, id 7's 12345 shows as 12,345. Id 9 is
        // absent, so the input shows "9" and a not-found line is logged.
        Ui<ucBase>(": UIWidget, mitevex.ucBase\n"
            + "btn: UISprite, UIButton, UIPlaySound, mitevex.ucButton strId=5\nbtn/Label: UILabel text=old\n"
            + "lbl: UILabel, mitevex.ucLabel strId=7 bCurrencies=true\n"
            + "chk: UIToggle, mitevex.ucCheckbox strId=5\nchk/Label: UILabel\n"
            + "in: UIInput, mitevex.ucInput strId=9\n"
            + "tex: UITexture, mitevex.ucTexture strId=5\ntex/Label: UILabel\n"
            + "pop: UIPopupList, mitevex.ucPopupList strId=5\npop/Label: UILabel",
            "for _, n in ipairs({'btn', 'lbl', 'chk', 'in', 'tex', 'pop'}) do add(c:get(n).text) end",
            "gd = { str = function(id) return ({ [5] = 'OK', [7] = '12345' })[id] end }");
        Assert.Equal(new[] { "OK", "12,345", "OK", "9", "OK", "OK" }, LuaLog());
        Assert.True(Logged("strId not found: 9"));
    }

    [Fact]
    public void PivotPosGivesTheCornersAndEdgesOfTheWidget()
    {
        var c = Ui<ucSprite>(": UISprite width=100 height=40 pivot=TopLeft, mitevex.ucSprite");
        for (int pv = 0; pv < 9; pv++) {
            // For a 100×40 TopLeft widget, pivot index pv gives column pv%3 and row pv/3. For
            // example, pv = 5 gives (100, −20).
            Assert.Equal(new Vector3(pv % 3 * 50, pv / 3 * -20, 0), c.pivotPos(pv));
        }
        // Switching to a Center pivot puts the TopLeft corner at (−50, 20). A plain ucBase with no
        // widget gives zero.
        c.pivot = (int)UIWidget.Pivot.Center;
        Assert.Equal(new Vector3(-50, 20, 0), c.pivotPos((int)UIWidget.Pivot.TopLeft));
        Assert.Equal(Vector3.zero, c.gameObject.AddComponent<ucBase>().pivotPos(0));
    }

    void Atlas(string path, string sprites)
    {
        // Writes an atlas prefab whose sprites are listed as name:WxH.
        Prefab("atlas/0/" + path, ": UIAtlas sprites=" + sprites);
    }

    [Fact]
    public void ButtonClickReachesLuaAndPlaysItsSound()
    {
        Atlas("at_Core", "00042:30x20,go:64x32");
        Resource("ui/click.ogg", "");
        // Setting sprite go, which is 64×32, makes u.w read 64 in the click handler. The click
        // also plays the button's UIPlaySound through an object named NGUI Sound.
        var b = Ui<ucButton>(": UISprite atlas=$atlas/0/at_Core spriteName=x, UIButton, UIPlaySound audioClip=$ui/click, BoxCollider, mitevex.ucButton\nLabel: UILabel",
            "c.text = 'Go'\nc.sprite = 'go'\nc:addEvent(0, function(u) add(u.text .. ' ' .. u.w) end)");
        b.gameObject.SendMessage("OnClick");
        Assert.Equal(new[] { "Go 64" }, LuaLog());
        Assert.True(GameObject.Find("NGUI Sound").GetComponent<AudioSource>().isPlaying);
        // icon 42 sets normalSprite to the five-digit name 00042.
        b.icon = 42;
        Assert.Equal("00042", b.inst.normalSprite);
        Resource("audio/sound/0003.ogg", "");
        // The old clip is read before sound is set, so its name is still click while sound now
        // reads 0003.
        var click = b.GetComponent<UIPlaySound>().audioClip;
        b.sound = "0003";
        Assert.Equal(("click", "0003"), (click.name, b.sound));
    }

    [Fact]
    public void LabelCurrencyAndStrikeStyles()
    {
        // bCurrencies groups thousands, as in 1,234,567, and bStrikethrough wraps the text in
        // [s]…[/s]. Non-numeric text with bCurrencies on is shown as given, and a line is logged.
        var c = Ui<ucLabel>(": UILabel, mitevex.ucLabel bCurrencies=true bStrikethrough=true", "c.text = '1234567'");
        Assert.Equal("[s]1,234,567[/s]", c.inst.text);
        c.bCurrencies = false;
        c.text = "12.5";
        Assert.Equal("[s]12.5[/s]", c.inst.text);
        c.bCurrencies = true;
        c.bStrikethrough = false;
        c.text = "abc";
        Assert.Equal("abc", c.inst.text);
        Assert.True(Logged("Value can't string to int"));
    }

    [Fact]
    public void SpritePicturesComeFromAtlasesNamedByIcon()
    {
        Atlas("at_Core", "00042:30x20,btn:10x10");
        Atlas("at_Core2", "01001:8x8");
        Atlas("at_playerIcon2", "10050:8x8");
        Atlas("at_treatureIcon2", "20049:8x8");
        Atlas("at_treatureIcon1", "21500:8x8");
        Atlas("at_Teach2", "31500:8x8");
        var c = Ui<ucSpriteData>(": UISprite, ucSpriteData",
            "c.icon = 42\nadd(c.atlas .. ' ' .. c.sprite .. ' ' .. tostring(c.isValid))\nc:setPic('0/at_Core', 'nope')\nadd(c.isValid)");
        Assert.Equal(new[] { "at_Core 00042 true", "false" }, LuaLog());
        // Each icon must resolve to the atlas paired with it here, and that atlas must hold the
        // sprite.
        foreach (var (icon, atlas) in new[] { (1001, "at_Core2"), (10050, "at_playerIcon2"), (20049, "at_treatureIcon2"), (21500, "at_treatureIcon1"), (31500, "at_Teach2") }) {
            c.icon = icon;
            Assert.Equal(atlas, c.atlas);
            Assert.True(c.isValid, atlas);
        }
    }

    [Fact]
    public void TextureLoadsByNameThroughTheGame()
    {
        Write("Resources/0/texture/bg.png", Png(64, 32));
        // bg resolves to Resources/0/texture/bg.png, and tw and th read the image's 64×32.
        var c = Ui<ucTexture>(": UITexture, mitevex.ucTexture\nLabel: UILabel", "c.tex = 'bg'\nc.text = 'hi'\nadd(c.tex .. ' ' .. c.tw .. 'x' .. c.th)");
        Assert.Equal(new[] { "bg 64x32" }, LuaLog());
        // An unknown name leaves mainTexture null.
        c.tex = "none";
        Assert.Null(c.mainTexture);
    }

    [Fact]
    public void ValueControlsHandTheirChangesToLua()
    {
        // The slider's background is 200 wide. chk starts on in toggle group 1 with chk2. The
        // popup gets items a→1 and b→2, and every control reports event 10 to on.
        var c = Ui<ucBase>(": UIWidget, mitevex.ucBase\n"
            + "bar: UISlider backgroundWidget=@bar/bg, mitevex.ucSlider\nbar/bg: UISprite width=200 height=20\nbar/Foreground: UISprite, UIButton\n"
            + "chk: UIToggle group=1 mIsActive=true, mitevex.ucCheckbox\nchk2: UIToggle group=1, mitevex.ucCheckbox\n"
            + "in: UIInput, mitevex.ucInput\npop: UIPopupList, mitevex.ucPopupList\npop/Label: UILabel\n"
            + "sb: UIScrollBar, UISprite width=20 height=150, mitevex.ucScrollBar",
            "function on(u) add(u.objName .. '=' .. tostring(u.objName == 'in' and u.text or u.value)) end\n"
            + "for _, n in ipairs({ 'bar', 'chk', 'chk2', 'in', 'pop', 'sb' }) do c:get(n):addEvent(10, on) end\n"
            + "c:get('bar'):addEvent(11, function(u) add('done ' .. u.w) end)\n"
            + "p = c:get('pop') p:addItem('a', 1) p:addItem('b', 2)");
        var bar = c.getObj("bar");
        // A drag of 50 across the 200-wide background gives 50/200 = 0.25. Releasing fires event
        // 11 with width 200.
        bar.SendMessage("OnDrag", new Vector2(50, 0));
        bar.SendMessage("OnPress", false);
        // The first click on chk2 turns chk off and chk2 on. The second click adds no line.
        c.getObj("chk2").SendMessage("OnClick");
        c.getObj("chk2").SendMessage("OnClick");
        // keyboard 4 sets NumberPad. The input and scroll bar each report once.
        LuaUnity.doString("c:get('in').text = 'abc' c:get('in').keyboard = 4 c:get('sb').value = 0.5");
        var pop = (ucPopupList)c.get("pop");
        pop.sendEvent(ucBase.evtClick);
        Assert.True(pop.isOpen);
        // Choosing b closes the open popup, and data reads b's value, 2.
        LuaUnity.doString("p.value = 'b'");
        Assert.False(pop.isOpen);
        Assert.Equal(2.0, pop.data);
        Assert.Equal(UIInput.KeyboardType.NumberPad, ((ucInput)c.get("in")).inst.keyboardType);
        Assert.Equal(new[] { "bar=0.25", "done 200", "chk=false", "chk2=true", "in=abc", "sb=0.5", "pop=b" }, LuaLog());
    }

    [Fact]
    public void TweensPlayStopAndJumpToAGridCell()
    {
        var c = Ui<ucTweenAll>(": UISprite, TweenPosition from=0,0,0 to=100,0,0 duration=1, TweenAlpha from=1 to=0 duration=1, mitevex.ucTweenAll\n"
            + "p: TweenPosition from=10,0,0 to=0,0,0, mitevex.ucTweenPosition\np/UIGrid: UIGrid cellWidth=100",
            "c:resetStop()\np = c:get('p')\np:stopIdx(3)");
        var s = c.GetComponent<UISprite>();
        var p = (ucTweenPosition)LuaUnity.l["p"];
        Assert.Equal(new Vector3(-190, 0, 0), p.pos);
        Assert.False(p.inst.enabled);
        // A stopped tween leaves x at 0.
        Host.Run(0.5f);
        Assert.Equal(0f, c.x);
        // resetPlay runs 0→100 over one second, so halfway x is about 50 and alpha about 0.5. At
        // the end, x = 100, alpha = 0 and the position tween is disabled.
        LuaUnity.doString("c:resetPlay()");
        Host.Run(0.5f);
        Assert.InRange(c.x, 40f, 60f);
        Assert.InRange(s.alpha, 0.4f, 0.6f);
        Host.Run(1f);
        Assert.Equal(100f, c.x);
        Assert.Equal(0f, s.alpha);
        Assert.False(c.tPos.enabled);
        // A second resetPlay starts again from 0. resetPlayRev after the end runs back to 0 and
        // alpha 1.
        LuaUnity.doString("c:resetPlay()");
        Host.Run(0.5f);
        Assert.InRange(c.x, 40f, 60f);
        Host.Run(1f);
        LuaUnity.doString("c:resetPlayRev()");
        Host.Run(0.5f);
        Assert.InRange(c.x, 40f, 60f);
        Host.Run(1f);
        Assert.Equal(0f, c.x);
        Assert.Equal(1f, s.alpha);
        LuaUnity.doString("c:resetPlay()");
        Host.Run(0.5f);
        Assert.InRange(c.x, 40f, 60f);
        // p.resetPlay runs p's tween to its end, x = 0.
        p.resetPlay();
        Host.Run(2f);
        Assert.Equal(0f, p.x);
    }

    [Fact]
    public void FpsLabelCountsFramesOfTheLastSecond()
    {
        var go = Spawn(": UIFPS");
        var label = go.GetComponent<UILabel>();
        // The label counts the frames of the last second, 30–31 over 1.05 s of host frames.
        Host.Run(1.05f);
        Assert.InRange(int.Parse(label.text), 30, 31);
        // At a timeScale of 0.01, the label shows 0 after the long run.
        Time.timeScale = 0.01f;
        Host.Run(201f);
        Assert.Equal("0", label.text);
        // A click disables the label.
        go.SendMessage("OnClick");
        Assert.False(label.enabled);
    }
}
