using com.game.plugin;
using LuaInterface;
using UnityEngine;

public class PhoneTests
{
    [Fact]
    public void DownAppSavesTheApkHandsItToThePhoneAndDropsOldResources()
    {
        using Game game = new Game();
        game.Started();
        byte[] apk = new byte[300 * 1024];
        System.Random.Shared.NextBytes(apk);
        Directory.CreateDirectory(Path.Combine(game.Root, "NewFKtest/app"));
        File.WriteAllBytes(Path.Combine(game.Root, "NewFKtest/app/update.apk"), apk);
        // Raising the served version to 1.1.0, against the 1.0.0 that Start sets, makes the
        // version check ask for an update.
        game.Edit("NewFKtest/config/init2_1.json", "\"1.0.0\"", "\"1.1.0\"");
        PlatformSDK.installedApk = null;
        game.Start();
        Assert.True(Game.Until(() => Game.Tip == "您版本需要更新!"));
        Game.View.GetChild("btn_ok").onClick.Call();
        Assert.True(Game.Until(() => PlatformSDK.installedApk != null));
        Assert.Equal(apk, File.ReadAllBytes(PlatformSDK.installedApk));
        // 300 * 1024 bytes show as 300KB of 300KB once the download ends.
        Assert.Equal("正在下载新的安装包(300KB/300KB)", Game.View.GetChild("tex_info").text);
        Assert.False(Directory.Exists(taurus.unity.ResourcesManager.RES_PATH));
    }

    [Fact]
    public void DownAppOfAMissingApkShowsTip()
    {
        using Game game = new Game();
        game.Edit("NewFKtest/config/init2_1.json", "\"1.0.0\"", "\"1.1.0\"");
        game.Start();
        Assert.True(Game.Until(() => Game.Tip == "您版本需要更新!"));
        Game.View.GetChild("btn_ok").onClick.Call();
        // No update.apk is served here, so the download gets 404 and the network tip appears.
        Assert.True(Game.Until(() => Game.Tip == "请检查您的网络设置!"));
    }

    [Fact]
    public void ShareCallsLuaBackOnce()
    {
        using Game game = new Game();
        GameApplication app = game.Started();
        app.ShareLink(1, "{}", Game.Lua<LuaFunction>("shared = 0 return function(r) shared = shared + r end"));
        Game.Until(() => Game.Lua<double>("return shared") > 0);
        // A further share action after the first callback must not call Lua again, so shared stays
        // 1.
        SDKCallBack.Instance.OnShareAction();
        PlayerLoop.RunFrame();
        Assert.Equal(1.0, Game.Lua<double>("return shared"));
    }

    [Fact]
    public void ClipboardBatteryAndRoomReachThePhone()
    {
        using Game game = new Game();
        GameApplication app = game.Start("127.0.0.1:9");
        app.CopyToClipboard("room 42");
        Assert.Equal("room 42", PlatformSDK.clipboard);
        PlatformSDK.batteryLevel = 73.6f;
        // 73.6 gives 73: the level is cut, not rounded.
        Assert.Equal(73, app.GetBatteryLevel());
        PlatformSDK.roomId = "123456";
        Assert.Equal("123456", app.GetRoomID());
    }

    [Fact]
    public void SecuritySdks()
    {
        securityConnection conn = new securityConnection();
        Assert.Equal(0, AppVest.init("key", "uuid"));
        // The port passes through and some address is filled in.
        Assert.Equal(0, AppVest.getServerIPAndPort(ref conn, "", 5021));
        Assert.Equal(5021, conn.port);
        Assert.NotEmpty(conn.ip);
        System.Text.StringBuilder ip = new System.Text.StringBuilder("ip:");
        AppVest.getClientIP(ip, 64);
        Assert.Matches(@"^ip:\d+\.\d+\.\d+\.\d+$", ip.ToString());
        Assert.Equal(150, DxyVest.Start("key"));
    }

    [Fact]
    public void ServerAddressBeforeInitGivesMinusOne()
    {
        securityConnection conn = new securityConnection();
        AppVest.init("", "");
        // After an init with empty key and id, the address request fails with -1.
        Assert.Equal(-1, AppVest.getServerIPAndPort(ref conn, "", 5021));
    }

    [Fact]
    public void WXLoginReachesLuaWithTheUserInfo()
    {
        using Game game = new Game();
        GameApplication app = game.Started();
        PlatformSDK.loginCode = "code1";
        app.WXLogin(Game.Lua<LuaFunction>("results = {} return function(r, json) results[#results + 1] = r info = json end"));
        Assert.True(Game.Until(() => Game.Lua<double>("return #results") == 2));
        Assert.Equal("10 0", Game.Lua<string>("return table.concat(results, ' ')"));
        Assert.Contains("\"openid\":\"o636f646531\"", Game.Lua<string>("return info"));
    }

    [Fact]
    public void RejectedTokenIsRefreshed()
    {
        using Game game = new Game();
        game.Started();
        List<int> results = new List<int>();
        SDKCallBack.Instance.AuthCallback = (r, json) => results.Add(r);
        SDKCallBack.Instance.WXGetToken("code2");
        Assert.True(Game.Until(() => results.Count == 2));
        results.Clear();
        string refresh = WXData.RefreshToken;
        WXData.AccessToken = "stale";
        SDKCallBack.Instance.CheckAccessToken();
        Assert.True(Game.Until(() => results.Count > 0));
        Assert.Equal(new[] { 0 }, results);
        Assert.NotEqual(refresh, WXData.RefreshToken);
    }

    [Fact]
    public void LoginFailuresGiveOne()
    {
        using Game game = new Game();
        GameApplication app = game.Started();
        WXData.AccessToken = null;
        List<int> results = new List<int>();
        SDKCallBack.Instance.AuthCallback = (r, json) => results.Add(r);
        SDKCallBack.Instance.CheckAccessToken();
        WXData.ApiBase = "http://127.0.0.1:9";
        SDKCallBack.Instance.WXGetToken("code1");
        // The null access token gives the first 1; the unreachable API base gives 10 and then 1
        // for the token request.
        Assert.True(Game.Until(() => results.Count == 3));
        Assert.Equal(new[] { 1, 10, 1 }, results);
    }
}
