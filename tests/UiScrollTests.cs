// UI controls that lay out, scroll and drag: grid, scroll view, list, panel, table, wrap content, drag camera,
// drag-and-drop items and UIDragObjectEx, made from prefab files the test writes and driven through Lua.
using System.Linq;
using mitevex;
using UnityEngine;
using Xunit;

public class UiScrollTests : UiTest
{
    [Fact]
    public void GridResetsReshowsAddsAndRemovesItems()
    {
        // The grid has cells of 100×50 with 2 per line, and its template is g/it. reshow(5) calls
        // the Lua function only for the indices logged here.
        var c = Ui<ucBase>(": UIWidget, mitevex.ucBase\n"
            + "g: UIGrid cellWidth=100 cellHeight=50 maxPerLine=2, mitevex.ucGrid template=@g/it resetItemNum=3\ng/it: UISprite, mitevex.ucSprite",
            "g = c:get('g')\ng:ResetAllItems()\ng:reshow(5, function(i, u) add(i .. ' ' .. u.objName) end)");
        var g = (ucGrid)c.get("g");
        Assert.Equal(new[] { "1 item01", "4 item011", "5 item012" }, LuaLog());
        // getItem counts from 0, and item i sits at (i%2×100, −(i/2)×50). For example, item 3 is
        // at (100,−50) and item 2 at (0,−50).
        Assert.Equal(new Vector3(100, -50, 0), g.getItem(3).pos);
        // reshow(2) then addItem(2) shows 4 items out of 7 children. getItem returns null past the
        // shown count.
        LuaUnity.doString("g:reshow(2) g:addItem(2)");
        Assert.Equal(4, g.itemNum);
        Assert.Equal(7, g.itemTotalNum);
        Assert.Equal("item013", g.getItem(2).objName);
        Assert.Equal(new Vector3(0, -50, 0), g.getItem(2).pos);
        Assert.Null(g.getItem(4));
        // ResetAllItems(2) leaves two children, item01 and item02.
        g.ResetAllItems(2);
        Assert.Equal(new[] { "item01", "item02" }, Enumerable.Range(0, g.itemTotalNum).Select(i => g.child(i).objName));
        // removeAllChild returns true when it removed something and false on a grid that is
        // already empty.
        Assert.True(g.removeAllChild());
        Assert.Equal(0, g.itemTotalNum);
        Assert.False(g.removeAllChild());
    }

    /// <summary>
    /// The panel clips to 300×100 and scrolls horizontally over 100-wide grid cells. The template
    /// has an icon child, and a selection sprite sits beside it.
    /// </summary>
    const string View = ": UIPanel baseClipRegion=0,0,300,100, UIScrollView movement=Horizontal, mitevex.ucScrollView\n"
        + "UIGrid: UIGrid cellWidth=100 cellHeight=100\ntemplate: UISprite, BoxCollider, mitevex.ucSprite\n"
        + "template/icon: UISprite, BoxCollider\nselection: UISprite";

    [Fact]
    public void ScrollViewAddsSelectsDragsAndDeletesItems()
    {
        // Event 5 reports selection with the index, and events 12, 11 and 14 are logged as start,
        // finish and stop. centerOnChild makes the view snap to an item after a drag.
        var c = Ui<ucScrollView>(View, "c:addEvent(5, function(u, i) add('sel ' .. i .. ' ' .. u.objName) end)\n"
            + "c:addEvent(12, function(u) add('start') end)\nc:addEvent(11, function(u) add('finish') end)\n"
            + "c:addEvent(14, function(u) add('stop') end)\nc.centerOnChild = true\n"
            + "c:reshow(4, function(i, u) add('item ' .. i .. ' ' .. u.objName) end)");
        // reshow selects item 1 and fires its select event before the per-item callbacks run.
        Assert.Equal(new[] { "sel 1 Item1", "item 1 Item1", "item 2 Item2", "item 3 Item3", "item 4 Item4" }, LuaLog());
        Host.Frame();
        Assert.Equal(new Vector3(200, 0, 0), c.getItem(2).pos);
        // Clicking the icon child selects its item: value becomes 2 and the selection sprite is
        // reparented under item 2.
        c.getItem(2).getObj("icon").SendMessage("OnClick");
        Assert.Equal(2, c.value);
        Assert.Same(c.getItem(2).transform, c.selection.transform.parent);
        var item = c.getItem(1).gameObject;
        // Two drags of −30 move the view −60 in x; the y of 10 is ignored for horizontal movement.
        // offsetX reads the same distance as +60.
        item.SendMessage("OnPress", true);
        item.SendMessage("OnDrag", new Vector2(-30, 0));
        item.SendMessage("OnDrag", new Vector2(-30, 10));
        item.SendMessage("OnPress", false);
        Assert.Equal(-60f, c.x);
        Assert.Equal(60f, c.offsetX);
        // After release, centering snaps to −100 within 2 s. It selects item 3 and fires start,
        // finish and stop.
        Host.Run(2f);
        Assert.Equal(-100f, c.x);
        Assert.Equal(new[] { "sel 3 Item3", "start", "finish", "stop" }, LuaLog().Skip(5));
        Assert.True(c.moveTo(2));
        Host.Run(2f);
        Assert.Equal(-200f, c.x);
        // Unanimated moves take effect at once, leaving offsetX at 100 after moveTo(1, false).
        LuaUnity.doString("c:moveTo(2, false) c:moveTo(1, false)");
        Assert.Equal(100f, c.offsetX);
        // delItem without an index deletes the selected item, and Item4 then holds value 3.
        // Deleting item 2 moves value to 1, and the selection sprite follows.
        Assert.True(c.delItem());
        Assert.Equal(3, c.itemNum);
        Assert.Equal("sel 3 Item4", LuaLog().Last());
        Assert.True(c.delItem(2));
        Assert.Equal(1, c.value);
        Assert.Equal(c.getItem(1).transform, c.selection.transform.parent);
        // After select(-1) and addItem, value reads 2 and the select event names the new Item5.
        LuaUnity.doString("c:select(-1) c:addItem()");
        Assert.Equal(2, c.value);
        Assert.Equal("sel 3 Item5", LuaLog().Last());
        Assert.True(c.delItem(0));
        Assert.Equal(1, c.value);
        Assert.Equal(c.getItem(1).transform, c.selection.transform.parent);
    }

    [Theory]
    [InlineData("Horizontal_Bottom", 300, 30, 10, -100)]
    [InlineData("Horizontal_Top", 300, 30, 10, 140)]
    [InlineData("Vertical_Right", 30, 200, 180, 20)]
    [InlineData("Vertical_Left", 30, 200, -160, 20)]
    public void ListPutsTheScrollBarBesideTheView(string style, float w, float h, float x, float y)
    {
        // The view is 300×200 at offset (10,20), and the bar is 30 thick on the side the style
        // names. For example, Vertical_Right gives x = 10 + 150 + 20 = 180 and Horizontal_Top
        // gives y = 20 + 100 + 20 = 140.
        var c = Ui<ucList>(": UIWidget, mitevex.ucList mScrollView=@sv mScrollBar=@sb mStyle=" + style + "\n"
            + "sv: Transform localPosition=10,20,0, UIPanel baseClipRegion=0,0,300,200, UIScrollView, mitevex.ucScrollView enableSelection=false\n"
            + "sv/UIGrid: UIGrid\nsv/template: UIWidget, mitevex.ucBase\nsb: UISprite, UIScrollBar, mitevex.ucScrollBar",
            "c:updateScrollBarByStyle()");
        var sb = c.mScrollBar;
        Assert.Equal(new[] { w, h, x, y }, new[] { sb.w, sb.h, sb.x, sb.y });
    }

    [Fact]
    public void PanelMakesAndRemovesItems()
    {
        // addItem names the new item after the template, it1. childCount 2 counts the template and
        // the new item.
        var c = Ui<ucPanel>(": UIPanel, mitevex.ucPanel\nit: UISprite, mitevex.ucSprite",
            "a = c:addItem()\nadd(a.objName .. ' ' .. c.childCount)");
        Assert.Equal(new[] { "it1 2" }, LuaLog());
        Assert.True(c.removeAllChild());
        // Removal finishes only at frame end, so childCount reaches 0 after a Frame.
        Host.Frame();
        Assert.Equal(0, c.childCount);
        Assert.False(c.removeAllChild());
    }

    [Fact]
    public void TableLaysOutAgainOnTheNextFrameAfterReset()
    {
        // The table has two columns with 5 padding. b goes at 5+100+5+5 = 115, and d on the next
        // row at y = −(5+40+5+5) = −55.
        var c = Ui<ucTable>(": UITable columns=2 padding=5,5, mitevex.ucTable\n"
            + "a: UISprite width=100 height=40 pivot=TopLeft\nb: UISprite width=60 height=20 pivot=TopLeft\nd: UISprite width=80 height=30 pivot=TopLeft");
        Host.Frame();
        Transform a = c.transform.Find("a"), b = c.transform.Find("b"), d = c.transform.Find("d");
        Assert.Equal(new Vector3(115, -5, 0), b.localPosition);
        Assert.Equal(new Vector3(5, -55, 0), d.localPosition);
        a.GetComponent<UISprite>().width = 150;
        // reset relays the table only on the next frame. With a 150 wide, b then moves to
        // 5+150+5+5 = 165.
        LuaUnity.doString("c:reset()");
        Assert.Equal(115f, b.localPosition.x);
        Host.Frame();
        Assert.Equal(165f, b.localPosition.x);
    }

    [Theory]
    [InlineData("Horizontal")]
    [InlineData("Vertical")]
    public void WrapContentHandsTheShownDataIndicesToLua(string movement)
    {
        // Items are 100 in size inside a 300 clip. Event 21 hands Lua the instance and its data
        // index, and setRange(0, 19) sets 20 data items, of which five instances first show 0–4.
        var c = Ui<ucBase>(": UIPanel baseClipRegion=0,0,300,300, UIScrollView movement=" + movement + ", mitevex.ucBase\n"
            + "w: UIWrapContent itemSize=100, mitevex.ucWrapContent\nw/item: UISprite, mitevex.ucSprite",
            "w = c:get('w')\nw:addEvent(21, function(u, wi, ri) add(u.objName .. ' ' .. ri) end)\nw:setRange(0, 19)");
        var w = (ucWrapContent)c.get("w");
        Assert.Equal(new[] { "item 0", "item2 1", "item3 2", "item4 3", "item5 4" }, LuaLog());
        Assert.Equal(20, w.itemNum);
        // After moveTo(10, false) and one frame, the instances report data indices 8–12 in some
        // order.
        LuaUnity.doString("log = {} w:moveTo(10, false)");
        Host.Frame();
        Assert.Equal(new[] { 8, 9, 10, 11, 12 }, LuaLog().Select(s => int.Parse(s.Split(' ')[1])).OrderBy(i => i));
        // Widening the range keeps curIndex at 10, and curIndexTo reads 13.
        LuaUnity.doString("w:setRange(0, 29)");
        Assert.Equal(new[] { 10, 13 }, new[] { w.curIndex, w.curIndexTo });
        // Moving to 30, past the last index 29, settles at curIndex 26 after the animation.
        w.moveTo(30);
        Host.Run(2f);
        Assert.Equal(26, w.curIndex);
    }

    [Fact]
    public void DragDropItemHandsStartAndReleaseToLuaAndLeavesTheCamera()
    {
        // it clones itself on drag and drives cam through UIDragCamera. it2 has the same camera
        // link but no clone option. The cam handlers return true.
        var c = Ui<ucBase>(": UIWidget, mitevex.ucBase\ncam: Camera, UIDraggableCamera, mitevex.ucDragCamera\n"
            + "it: Transform localPosition=50,0,0, UISprite, BoxCollider, UIDragCamera draggableCamera=@cam, mitevex.ucSprite, "
            + "mitevex.ucDragDropItemCtrl cloneOnDrag=true mDragCamera=@cam\ntarget: UISprite, mitevex.ucSprite\n"
            + "it2: UISprite, BoxCollider, UIDragCamera draggableCamera=@cam, mitevex.ucSprite, mitevex.ucDragDropItemCtrl",
            "it = c:get('it')\nit:addEvent(17, function(u) add('start ' .. u.objName .. ' ' .. u.x) end)\n"
            + "it:addEvent(18, function(u, t) add('drop ' .. t.name) end)\n"
            + "cam = c:get('cam')\ncam:addEvent(17, function(u) add('cam start ' .. u.objName) return true end)\n"
            + "cam:addEvent(18, function(u, t) add('cam drop ' .. t.name) return true end)");
        var it = c.getObj("it");
        var cam = (ucDragCamera)c.get("cam");
        Host.Frame();
        // A drag before any drag start moves the camera the opposite way, to −10.
        it.SendMessage("OnDrag", new Vector2(10, 0));
        Assert.Equal(-10f, cam.x);
        // Drag start hands UICamera a clone. Dragging the clone by 5 moves it from 60 to 65 and
        // leaves the camera still.
        it.SendMessage("OnDragStart");
        var clone = UICamera.currentTouch.dragged;
        Assert.NotSame(it, clone);
        clone.SendMessage("OnDrag", new Vector2(5, 0));
        Assert.Equal(-10f, cam.x);
        Assert.Equal(65f, clone.transform.localPosition.x);
        UICamera.hoveredObject = c.getObj("target");
        // Dropping on the hovered target destroys the clone by the next frame and leaves it at 50.
        // The camera's start fires before the item's, and the item's drop before the camera's.
        clone.SendMessage("OnDragEnd");
        Host.Frame();
        Assert.True(clone == null);
        Assert.Equal(50f, it.transform.localPosition.x);
        Assert.Equal(new[] { "cam start it(Clone)", "start it(Clone) 60", "drop target", "cam drop target" }, LuaLog());
        var it2 = c.getObj("it2");
        // it2 starts and ends a drag without cloning, so a later drag still moves the camera, to
        // −20.
        it2.SendMessage("OnDragStart");
        it2.SendMessage("OnDragEnd");
        it2.SendMessage("OnDrag", new Vector2(10, 0));
        Assert.Equal(-20f, cam.x);
    }

    [Fact]
    public void DragObjectExReturnsToWhereItStarted()
    {
        // The object starts at x = 10, and the drag moves it by its delta to (30,5). Its collider
        // is off while dragging.
        var go = Spawn(": Transform localPosition=10,0,0, UISprite, BoxCollider, UIDragObjectEx");
        var col = go.GetComponent<BoxCollider>();
        go.SendMessage("OnDragStart");
        go.SendMessage("OnDrag", new Vector2(20, 5));
        Assert.Equal(new Vector3(30, 5, 0), go.transform.localPosition);
        Assert.False(col.enabled);
        // Ending the drag puts the object back where it started and turns the collider on again.
        go.SendMessage("OnDragEnd");
        Assert.Equal(new Vector3(10, 0, 0), go.transform.localPosition);
        Assert.True(col.enabled);
        // With isRestorePosition false, the dragged position is kept, and the collider is still
        // re-enabled.
        go.GetComponent<UIDragObjectEx>().isRestorePosition = false;
        go.SendMessage("OnDragStart");
        go.SendMessage("OnDrag", new Vector2(20, 5));
        go.SendMessage("OnDragEnd");
        Assert.Equal(new Vector3(30, 5, 0), go.transform.localPosition);
        Assert.True(col.enabled);
    }
}
