// The scene's part, which Unity's editor would hold: the GameObjects with the game's components and
// their inspector fields, pointed at the stand-in server; then the player loop, frame after frame.
// Arguments: the server's host:port (127.0.0.1:6789) and the number of frames to run (no end).
using System;
using System.Threading;
using UnityEngine;

int exceptions = 0;
Application.logMessageReceived += (message, stackTrace, type) => exceptions += type == LogType.Exception ? 1 : 0;
Scene.Load(args.Length > 0 ? args[0] : "127.0.0.1:6789");
int frames = args.Length > 1 ? int.Parse(args[1]) : int.MaxValue;
for (int i = 0; i < frames; i++)
{
    PlayerLoop.RunFrame();
    Thread.Sleep(1000 / Application.targetFrameRate);
}
PlayerLoop.Quit();
Console.WriteLine("{0} frames, {1} exceptions", frames, exceptions);
return exceptions == 0 ? 0 : 1;

public static class Scene
{
    public static GameObject[] Load(string server)
    {
        WXData.ApiBase = "http://" + server;
        GameObject main = new GameObject("GameApplication");
        main.SetActive(false);
        GameApplication app = main.AddComponent<GameApplication>();
        app.musicSource = new GameObject("MusicSource").AddComponent<AudioSource>();
        app.voiceSource = new GameObject("VoiceSource").AddComponent<AudioSource>();
        main.AddComponent<VerCheck>().configServer = server;
        GameObject sdk = new GameObject("SDKCallBack");
        sdk.AddComponent<SDKCallBack>();
        main.SetActive(true);
        return new[] { main, sdk, app.musicSource.gameObject, app.voiceSource.gameObject };
    }
}
