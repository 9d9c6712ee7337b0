/*
 * Checks that calls into the Bugly agent take effect only once InitBugly has run. It also checks
 * the test console, which is fed by Debug.LogError: it keeps only its newest logs, switches to its
 * log page on an error, answers its open and clear buttons, and stops listing once it is closed.
 */
using FairyGUI;
using UnityEngine;

public class DebugTests
{
    [Fact]
    public void BuglyGetsUserDataOnlyAfterInit()
    {
        using Game game = new Game();
        GameApplication app = game.Start("127.0.0.1:9");
        app.SetBuglyUserID("early");
        app.AddBuglyUserValue("k", "early");
        Assert.Null(BuglyAgent.UserId);
        Assert.Empty(BuglyAgent.SceneData);
        app.InitBugly("android-id", "ios-id");
        app.SetBuglyUserID("u1");
        app.AddBuglyUserValue("k", "v");
        Assert.Equal(("android-id", true, "u1", "v"), (BuglyAgent.AppId, BuglyAgent.ExceptionHandlerEnabled, BuglyAgent.UserId, BuglyAgent.SceneData["k"]));
    }

    [Fact]
    public void TestConsoleListsTheLastLogsAndItsButtonsWork()
    {
        TestConsole console = new TestConsole { maxLogCount = 3, errorAutoOpen = true };
        console.Open();
        console.Open();
        GComponent view = GRoot.inst.GetChild("Main").asCom;
        GList list = view.GetChild("list").asList;
        for (int i = 0; i < 5; i++)
        {
            Debug.LogError("log " + i);
        }
        // Five errors with maxLogCount 3 leave only the last three, logs 2 to 4, oldest first.
        Assert.Equal("log 2,log 3,log 4", string.Join(",", Enumerable.Range(0, list.numChildren).Select(i => list.GetChildAt(i).asCom.GetChild("n0").text)));
        Assert.Equal(1, view.GetController("log").selectedIndex);
        view.GetChild("btn_open").onClick.Call();
        Assert.Equal(0, view.GetController("log").selectedIndex);
        view.GetChild("btn_clear").onClick.Call();
        Assert.Equal(0, list.numChildren);
        console.Close();
        // After Close the view is off the root, and a new error adds no row.
        Debug.LogError("after close");
        Assert.Null(view.parent);
        Assert.Equal(0, list.numChildren);
    }
}
