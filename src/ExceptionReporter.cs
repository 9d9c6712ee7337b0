/*
 * Wraps the Bugly agent. setUserID and AddUserValue do nothing until init has run, and init passes
 * only the Android app id.
 */
using UnityEngine;

class ExceptionReporter
{
    bool bInit = false;
    public ExceptionReporter()
    {

    }

    public void init(string androidAppID, string iosAppID)
    {
        BuglyAgent.InitWithAppId(androidAppID);
        BuglyAgent.EnableExceptionHandler();
        bInit = true;
    }

    public void setUserID(string userID)
    {
        if (!bInit)
            return;
        BuglyAgent.SetUserId(userID);
    }

    public void AddUserValue(string key, string value)
    {
        if (!bInit)
            return;
        BuglyAgent.AddSceneData(key, value);
    }
}
