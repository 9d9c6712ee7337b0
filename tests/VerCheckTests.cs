/*
 * xUnit tests that drive the hot-update startup through a Game harness and check the results of
 * its version check. Each test builds a fresh Game in a using block and sometimes edits the served
 * files before starting. Started() is used where startup must finish, and Start() with Until where
 * the test waits for a tip or for Lua to start.
 */
using taurus.unity;

public class VerCheckTests
{
    /// <summary>
    /// Served init config; the tests edit it by replacing its "1.0.0" and "false" text.
    /// </summary>
    const string Init = "NewFKtest/config/init2_1.json";

    [Fact]
    public void ConfigIsReadAndActedOn()
    {
        using Game game = new Game();
        game.Started();
        Assert.Equal("http://" + game.Host + "/NewFKtest", Hotupdate.PackUrl);
        Assert.Equal("http://" + game.Host + "/voice/upload", Voice.VoiceUpload);
        Assert.Equal("http://" + game.Host + "/voice/", Voice.VoiceDownload);
        Assert.Null(Game.View);
    }

    [Fact]
    public void NewerServerVersionShowsUpdateTip()
    {
        using Game game = new Game();
        // A server version of 1.1.0 against the local 1.0.0 must produce the update tip.
        game.Edit(Init, "\"1.0.0\"", "\"1.1.0\"");
        game.Start();
        Assert.True(Game.Until(() => Game.Tip == "您版本需要更新!"));
    }

    [Fact]
    public void ReviewFlagHidesSdkAndSkipsComparison()
    {
        using Game game = new Game();
        game.Edit(Init, "\"1.0.0\"", "\"2.0.0\"");
        game.Edit(Init, "false", "true");
        // Copies the 1.0.0 asset config under the 2.0.0 name so the raised version still has a
        // config to download.
        game.Write("NewFKtest/config/asset_config2.0.0.json", File.ReadAllText(Path.Combine(game.Root, "NewFKtest/config/asset_config1.0.0.json")));
        game.Start();
        Assert.True(Game.Until(() => Game.LuaStarted));
        Assert.True(GameApplication.HideSdk);
    }

    [Fact]
    public void UnreachableServerShowsRetryTipAndOkTriesAgain()
    {
        using Game game = new Game();
        // Loopback port 9 makes the config download fail.
        game.Start("127.0.0.1:9");
        Assert.True(Game.Until(() => Game.Tip == "资源配置下载失败，请检查您的网络设置!"));
        // Points the check back at the working host so the retry from OK succeeds.
        VerCheck.Instance.configServer = game.Host;
        Game.View.GetChild("btn_ok").onClick.Call();
        Assert.Equal(0, Game.View.GetController("state").selectedIndex);
        Assert.True(Game.Until(() => Game.LuaStarted));
    }

    [Fact]
    public void FirstRunDownloadsBundlesThenSecondRunDownloadsNothing()
    {
        using Game game = new Game();
        game.Started();
        Assert.Equal("1.0.0", File.ReadAllText(ResourcesManager.PACK_PATH + "version.txt"));
        Assert.True(File.Exists(ResourcesManager.PACK_PATH + "asset_config1.0.0.json"));
        Assert.Equal("1.0.1", Hotupdate.GetLocalVersion("base/sound/").ToString());
        Assert.Equal("1.0.1", Hotupdate.GetLocalVersion("base/game/").ToString());

        // Removing the served bundles makes the second Started() depend on the bundles already
        // stored locally.
        Directory.Delete(Path.Combine(game.Root, "NewFKtest/base"), true);
        game.Started();
    }

    [Fact]
    public void BrokenLocalConfigShowsTip()
    {
        using Game game = new Game();
        game.Started();
        // A lone "{" is unparsable JSON.
        File.WriteAllText(ResourcesManager.PACK_PATH + "base/sound/asset_config.json", "{");
        game.Start();
        Assert.True(Game.Until(() => Game.Tip == "游戏资源损坏，请重新安装新包!"));
    }

    [Fact]
    public void MissingBundleShowsTipAndRetryLoadsIt()
    {
        using Game game = new Game();
        string bundle = Path.Combine(game.Root, "NewFKtest/base/sound/1.0.1");
        // Renaming the 1.0.1 directory removes the bundle from the server until it is moved back.
        Directory.Move(bundle, bundle + "x");
        game.Start();
        Assert.True(Game.Until(() => Game.Tip == "base/sound资源下载失败，请检查您的网络设置!"));
        Directory.Move(bundle + "x", bundle);
        FairyGUI.GComponent view = Game.View;
        view.GetChild("btn_ok").onClick.Call();
        Assert.True(Game.Until(() => Game.LuaStarted));
        // Precision 3 compares the slider value to 100 rounded to three decimals.
        Assert.Equal(100, view.GetChild("pb_progress").asSlider.value, 3);
    }
}
