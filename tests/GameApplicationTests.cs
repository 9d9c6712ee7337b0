using UnityEngine;

public class GameApplicationTests
{
    [Fact]
    public void AwakeReadsLevelsStartHandsCallbacksUpdateDrivesMusic()
    {
        using Game game = new Game();
        GameApplication app = game.Start("127.0.0.1:9");
        Assert.Equal(50, app.MusicValue);
        Assert.Equal(0.5f, app.musicSource.volume);
        Assert.Null(SDKCallBack.Instance.ShareCallback);
        PlayerLoop.RunFrame();
        Assert.NotNull(SDKCallBack.Instance.AuthCallback);
        Assert.NotNull(SDKCallBack.Instance.ShareCallback);

        app.musicSource.clip = AudioClip.Create("bgm", 8000, 1, 8000, false);
        Game.Until(() => app.musicSource.time > 0.05f);
        app.StopMusic = 1;
        PlayerLoop.RunFrame();
        Assert.False(app.musicSource.isPlaying);
        Assert.True(app.musicSource.time > 0.05f);
        app.StopMusic = 0;
        PlayerLoop.RunFrame();
        Assert.True(app.musicSource.isPlaying);
        // At level 4 the music is stopped and rewound to 0, not merely paused as StopMusic does.
        app.MusicValue = 4;
        PlayerLoop.RunFrame();
        Assert.False(app.musicSource.isPlaying);
        Assert.Equal(0f, app.musicSource.time);

        app = game.Start("127.0.0.1:9");
        Assert.Equal(4, app.MusicValue);
        Assert.Equal(50, app.SoundValue);
    }
}
