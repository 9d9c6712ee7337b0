/*
 * Writes Lua modules into the served bundle folder, starts the scene until its main module is
 * loaded, and checks the results through Lua globals read with Game.Lua. The tests cover the pause
 * and resume hooks, UnExtendLua, the DSAnimationCurve binding, LuaProfiler ids and RestartGame.
 */
using LuaInterface;
using UnityEngine;

public class LuaTests
{
    /// <summary>
    /// The served main module, which the running game loads as base.game.main.
    /// </summary>
    const string Module = "NewFKtest/base/game/1.0.1/main.lua";

    [Fact]
    public void PauseAndResumeReachLuaAndAreOptional()
    {
        using Game game = new Game();
        game.Write(Module, "OnApplicationPause = function() paused = true end OnApplicationActive = function() active = true end");
        game.Started();
        PlayerLoop.Pause(true);
        Assert.True(Game.Lua<bool>("return paused and not active"));
        PlayerLoop.Pause(false);
        Assert.True(Game.Lua<bool>("return active"));

        int errors = 0;
        Application.logMessageReceived += (message, stackTrace, type) => errors += type == LogType.Exception ? 1 : 0;
        // This overwrites the copy unpacked on the first start, which Start leaves in place, so
        // the second start runs a main that clears both hooks; pausing must then log no exception.
        File.WriteAllText(taurus.unity.ResourcesManager.PACK_PATH + "base/game/main.lua", "OnApplicationPause = nil OnApplicationActive = nil");
        game.Started();
        Assert.Null(Game.Lua<object>("return OnApplicationPause"));
        PlayerLoop.Pause(true);
        PlayerLoop.Pause(false);
        Assert.Equal(0, errors);
    }

    [Fact]
    public void UnExtendLuaMakesTheNextRequireRunTheModuleAgain()
    {
        using Game game = new Game();
        game.Write(Module, "runs = (runs or 0) + 1");
        game.Write("NewFKtest/base/game/1.0.1/other.lua", "");
        game.Write("NewFKtest/base/game/1.0.1/ui/hall.lua", "halls = (halls or 0) + 1");
        GameApplication app = game.Started();
        Game.Lua<object>("require 'base.game.ui.hall'");
        LuaTable data = Game.Lua<LuaTable>("return { bundle = 'base.game' }");
        // Dropping bundle base.game makes the next require run main and ui.hall again, so each
        // counter goes from 1 to 2.
        app.UnExtendLua(data);
        Assert.Equal(2.0, Game.Lua<double>("require 'base.game.main' return runs"));
        Assert.Null(Game.Lua<object>("return package.loaded['base.game.other']"));
        Assert.Equal(2.0, Game.Lua<double>("require 'base.game.ui.hall' return halls"));
    }

    [Fact]
    public void DSAnimationCurveIsBound()
    {
        using Game game = new Game();
        game.Started();
        Assert.Equal(" (DSAnimationCurve)", Game.Lua<string>("a = DSAnimationCurve.New() b = DSAnimationCurve.New() return tostring(a)"));
        Assert.True(Game.Lua<bool>("return a == a and a ~= b"));
        // Assigning through Lua shares one AnimationCurve object, seen alike from Lua and from C#.
        Assert.Same(Game.Lua<DSAnimationCurve>("return b").animationCurve, Game.Lua<AnimationCurve>("a.animationCurve = b.animationCurve return a.animationCurve"));
        Assert.Same(Game.Lua<AnimationCurve>("return b.animationCurve"), Game.Lua<DSAnimationCurve>("return a").animationCurve);
    }

    [Fact]
    public void DSAnimationCurveNewWithArgumentsRaises()
    {
        using Game game = new Game();
        game.Started();
        Assert.Equal("invalid arguments to ctor method: DSAnimationCurve.New", Game.Lua<string>("return select(2, pcall(DSAnimationCurve.New, 1))"));
    }

    [Fact]
    public void LuaProfilerHandsOutIds()
    {
        LuaProfiler.Clear();
        Assert.Equal(0, LuaProfiler.GetID("a"));
        Assert.Equal(1, LuaProfiler.GetID("b"));
        LuaProfiler.BeginSample(1);
        // After Clear, ids start again at 0 and id 0 no longer exists, so sampling it throws.
        LuaProfiler.Clear();
        Assert.Throws<ArgumentOutOfRangeException>(() => LuaProfiler.BeginSample(0));
    }

    [Fact]
    public void RestartGameRunsTheChecksAndMainAgain()
    {
        using Game game = new Game();
        GameApplication app = game.Started();
        Game.Lua<object>("old = true");
        LuaClient first = LuaClient.Instance;
        app.RestartGame();
        PlayerLoop.Pause(true);
        Assert.NotNull(Game.View);
        Assert.True(Game.Until(() => LuaClient.Instance != null && Game.LuaStarted));
        // The old client compares equal to null once destroyed, and the new main runs in a fresh
        // Lua state without the old global.
        Assert.True(first == null);
        Assert.Same(LuaClient.Instance, app.GetComponent<DSLuaClient>());
        Assert.Null(Game.Lua<object>("return old"));
    }
}
