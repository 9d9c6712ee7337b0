/*
 * Each Game copies the test output's www folder into a fresh temporary root and serves it on a
 * port the system picks. It also deletes the app's saved data, so every test starts like a fresh
 * install. Start tears down the previous scene and every UI object on the root before loading
 * again, and Until runs frames until a condition holds or time runs out. Tests share static state
 * such as GRoot.inst and LuaClient.Instance, and the assembly attribute runs them one at a time.
 * Dispose stops the scene and the server and removes the root.
 */
using FairyGUI;
using LuaInterface;
using Microsoft.AspNetCore.Builder;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The stand-in server on a free port, serving a copy of the example's folder, and the example's
// scene run frame by frame.
public sealed class Game : IDisposable
{
    public readonly string Root = Directory.CreateTempSubdirectory().FullName;
    public readonly string Host;
    readonly WebApplication _server;
    GameObject[] _scene = Array.Empty<GameObject>();

    public Game()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "www"), "*", SearchOption.AllDirectories))
        {
            Write(Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "www"), file), File.ReadAllText(file));
        }
        _server = StubServer.Start(Root, "http://127.0.0.1:0");
        Host = new Uri(_server.Urls.First()).Authority;
        foreach (string file in Directory.GetFiles(Root, "*.json", SearchOption.AllDirectories))
        {
            File.WriteAllText(file, File.ReadAllText(file).Replace("127.0.0.1:6789", Host));
        }
        if (Directory.Exists(Application.persistentDataPath))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }
    }

    public static GComponent View
    {
        get { return GRoot.inst.GetChild("Version")?.asCom; }
    }

    public static string Tip
    {
        // Gives the tip text only while the state controller is on page 1, and null otherwise,
        // including when no Version view exists.
        get { return View?.GetController("state").selectedIndex == 1 ? View.GetChild("tex_tip").text : null; }
    }

    public static bool LuaStarted
    {
        get { return LuaClient.Instance != null && Lua<bool>("return package.loaded['base.game.main'] ~= nil"); }
    }

    public static T Lua<T>(string chunk)
    {
        return LuaClient.GetMainState().DoString<T>(chunk);
    }

    public void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, path)));
        File.WriteAllText(Path.Combine(Root, path), text);
    }

    public void Edit(string path, string from, string to)
    {
        Write(path, File.ReadAllText(Path.Combine(Root, path)).Replace(from, to));
    }

    // Starts the scene afresh, as a new launch of the app does; what it saved stays.
    public GameApplication Start(string host = null)
    {
        // Destroying the old scene and emptying the UI root keeps an earlier run's views from
        // being found by View.
        Stop();
        GameApplication.AppVersion.FillData(new Version("1.0.0"));
        GameApplication.HideSdk = false;
        _scene = Scene.Load(host ?? Host);
        return GameApplication.Instance;
    }

    public GameApplication Started()
    {
        GameApplication app = Start();
        Assert.True(Until(() => LuaStarted));
        return app;
    }

    public static bool Until(Func<bool> done, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // The condition is checked before each frame, so one that already holds returns at once.
        // The short sleep gives background work such as HTTP requests time between frames. A
        // timeout returns false rather than throwing, so callers wrap it in Assert.True where it
        // must hold.
        while (!done())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            PlayerLoop.RunFrame();
            Thread.Sleep(2);
        }
        return true;
    }

    void Stop()
    {
        foreach (GameObject go in _scene)
        {
            UnityEngine.Object.Destroy(go);
        }
        while (GRoot.inst.numChildren > 0)
        {
            GRoot.inst.GetChildAt(0).RemoveFromParent();
        }
    }

    public void Dispose()
    {
        Stop();
        _server.StopAsync().Wait();
        Directory.Delete(Root, true);
    }
}
