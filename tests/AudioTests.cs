// Audio through GameMain (AudioManager), the Lua-side ObjectPool and the ThreadManager's workers.
using System.Linq;
using System.Reflection;
using System.Threading;
using mitevex;
using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
    GameMain Game(string lua = "function gameInit() end")
    {
        // Writes empty clips for the sounds the tests play; sound id 7 is looked up by the
        // four-digit name 0007, as the clip name asserted below shows.
        foreach (var f in new[] { "sound/0007", "voice/hi", "music/bg" }) Resource("audio/" + f + ".ogg", "");
        return StartGame(lua);
    }

    [Fact]
    public void LuaPlaysSoundsVoicesAndMusicThroughGameMainWithItsVolumesAndSwitches()
    {
        // Sound volume is set before the sound plays and music volume after the music starts, so
        // both a new source and a playing one get their volume.
        var gm = Game(@"G = luanet.import_type('GameMain')
function gameInit()
    G.soundVolume = 0.5
    s, v = G.playSound(7), G.playVoice('hi')
    G.playMusic('bg')
    G.musicVolume = 0.3
end");
        Assert.Equal(0.5f, NGUITools.soundVolume);
        var s = (AudioSource)LuaUnity.l["s"];
        Assert.True(s.isPlaying && !s.loop && s.volume == 0.5f && s.clip.name == "0007");
        Assert.Same(gm.transform, s.transform.parent);
        Assert.Equal("hi", ((AudioSource)LuaUnity.l["v"]).clip.name);
        var music = gm.GetComponent<AudioSource>();
        Assert.True(music.isPlaying && music.loop && music.volume == 0.3f && music.clip.name == "bg");
        // After 1.1 seconds the one-shot sound compares equal to null, while the looping music
        // still plays.
        Host.Run(1.1f);
        Assert.True(s == null);
        Assert.True(music.isPlaying);

        GameMain.enableMusic = false;
        Assert.False(music.isPlaying);
        Assert.Null(music.clip);
        GameMain.playMusic("bg");
        Assert.Null(music.clip);

        // While sound is off the NGUI volume stays 0 and playSound gives null; a volume set
        // meanwhile is applied when sound comes back.
        GameMain.enableSound = false;
        Assert.Equal(0f, NGUITools.soundVolume);
        Assert.Null(GameMain.playSound(7));
        GameMain.soundVolume = 0.8f;
        Assert.Equal(0f, NGUITools.soundVolume);
        GameMain.enableSound = true;
        Assert.Equal(0.8f, NGUITools.soundVolume);

        Assert.Null(GameMain.playSound("none", Vector3.zero));
        Assert.True(Logged("playSound failed: audio/sound/none.ogg"));
    }

    [Fact]
    public void LoopSoundsStayAndOnceFrameSoundsPlayOncePerFrame()
    {
        Game();
        var once = AudioManager.FLAG.ONCE_FRAME;
        // ONCE_FRAME refuses a second play of one id within a frame; a play without the flag still
        // goes through.
        Assert.NotNull(GameMain.playSound(7, Vector3.zero, null, once));
        Assert.Null(GameMain.playSound(7, Vector3.zero, null, once));
        Assert.NotNull(GameMain.playSound(7));
        Assert.Null(GameMain.playSound("none", Vector3.zero, null, once));
        Assert.Null(GameMain.playSound("none", Vector3.zero, null, once));
        Assert.Single(log, l => l.Contains("playSound failed: audio/sound/none"));
        // A new frame lifts that block; the BG flag makes the sound loop, so it outlives the two
        // seconds that the plain sound did not.
        Host.Frame();
        var loop = GameMain.playSound(7, new Vector3(1, 2, 0), null, AudioManager.FLAG.BG | once);
        Assert.Equal(new Vector3(1, 2, 0), loop.transform.localPosition);
        Host.Run(2);
        Assert.True(loop != null && loop.isPlaying && loop.loop);
    }

    [Fact]
    public void LuaPoolsRecycleAndUpdateTrimsToTheMaximumAfterItsInterval()
    {
        StartGame(@"made, reset, gone = 0, 0, 0
P = luanet.import_type('mitevex.ObjectPool')
function gameInit()
    pool = P.addPool(function() made = made + 1 return { n = made } end,
        function(o) reset = reset + 1 end, function(o) gone = gone + 1 end, 1)
    local a, b = pool:pop(), pool:pop()
    pool:push(a) pool:push(b)
    again = pool:pop().n
    pool:push(b)
    same = P.getPool(pool.mID) == pool
    for i = 1, 11 do
        local p = P.addPool(function() return {} end, nil, function(o) gone = gone + 1 end)
        p:push(p:pop()) p:push({})
        same = same and P.getPool(p.mID) == p and P.getPool(p.mID + 1) == nil
    end
end
function gameUpdate(dt) P.update() end");
        var l = LuaUnity.l;
        // Lua numbers come back as doubles: the third pop reused the last object pushed (n = 2)
        // instead of making one, reset ran once in all, and getPool found each pool but nothing
        // under the next id.
        Assert.Equal(new object[] { 2.0, 1.0, 2.0, true }, new[] { l["made"], l["reset"], l["again"], l["same"] });
        // The last trim (static) is put at now, whatever time the start took.
        typeof(ObjectPool).GetField("sLastUpdate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Time.realtimeSinceStartup);
        // Nine seconds past the mark the surplus remains; by 10.5 one object is destroyed,
        // bringing the first pool (maximum 1, holding two) to its maximum, while the pools given
        // no maximum lose nothing.
        Host.Run(9);
        Assert.Equal(0.0, l["gone"]);
        Host.Run(1.5f);
        Assert.Equal(1.0, l["gone"]);
    }

    [Fact]
    public void ThreadWorkersFinishQueuedWork()
    {
        var main = Thread.CurrentThread.ManagedThreadId;
        var tm = new ThreadManager(w => {
            var wo = (ThreadManager.WorkObject)w;
            // Adds 1 only on the test's own thread, so ret == req * 2 below proves each item ran
            // on a worker.
            wo.ret = (int)wo.req * 2 + (Thread.CurrentThread.ManagedThreadId == main ? 1 : 0);
            wo.finished = true;
            return null;
        });
        tm.createThreads(3);
        var works = Enumerable.Range(0, 10).Select(i => tm.pushWorkObj(i)).ToList();
        // Called right after queuing; the empty queue and ten finished items afterwards show the
        // queued work is done first.
        tm.destroyThreads();
        Assert.Equal(0, tm.workNum());
        Assert.All(works, wo => Assert.True(wo.finished && (int)wo.ret == (int)wo.req * 2));
    }
}
