// Stand-in for the Bugly crash-report service: it keeps what it was sent.
using System.Collections.Generic;

public static class BuglyAgent
{
    public static string AppId { get; private set; }
    public static bool ExceptionHandlerEnabled { get; private set; }
    public static string UserId { get; private set; }
    public static readonly Dictionary<string, string> SceneData = new Dictionary<string, string>();

    public static void InitWithAppId(string appId)
    {
        AppId = appId;
    }

    public static void EnableExceptionHandler()
    {
        // This only sets a flag, so no log or exception is captured, unlike Bugly's handler.
        ExceptionHandlerEnabled = true;
    }

    public static void SetUserId(string userId)
    {
        UserId = userId;
    }

    public static void AddSceneData(string key, string value)
    {
        SceneData[key] = value;
    }
}
