using LuaInterface;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using ZXing;

public class MediaTests
{
    [Fact]
    public void MusicSoundAndVoicePlay()
    {
        using Game game = new Game();
        // A silent clip file in the served sound bundle, for PlaySound and the Resources load
        // below.
        File.WriteAllBytes(Path.Combine(game.Root, "NewFKtest/base/sound/1.0.1/click.pcm"), new byte[1600]);
        GameApplication app = game.Started();
        app.MusicValue = 30;
        Assert.Equal(30, PlayerPrefs.GetInt("music"));
        // Volume is the level over 100: 30 gives 0.3, as the default 50 gives 0.5.
        Assert.Equal(0.3f, app.musicSource.volume);
        app.PlayMuisc("base/sound", "bgm");
        PlayerLoop.RunFrame();
        Assert.Equal("bgm", app.musicSource.clip.name);
        Assert.True(app.musicSource.isPlaying);

        AudioSource stage = GameObject.Find("Stage").GetComponent<AudioSource>();
        app.SoundValue = 4;
        app.PlaySound("click");
        // Level 4 mutes sound effects while level 5 plays them.
        Assert.False(stage.isPlaying);
        app.SoundValue = 5;
        app.PlaySound("click");
        Assert.True(stage.isPlaying);
        app.PlayVoice(ResourcesClip("click"));
        Assert.True(app.voiceSource.isPlaying);
    }

    static AudioClip ResourcesClip(string path)
    {
        return taurus.unity.ResourcesManager.LoadObject<AudioClip>(path);
    }

    [Fact]
    public void RecordingIsUploadedAndDownloadedByName()
    {
        using Game game = new Game();
        game.Started();
        Microphone.input = Enumerable.Range(0, 16000).Select(i => (float)Math.Sin(i / 10.0) * 0.8f).ToArray();
        Voice.BeginRecord();
        // Waiting for position 9000 lets the recording run long enough to be kept, unlike the
        // half-second one below.
        Game.Until(() => Microphone.GetPosition(null) >= 9000);
        Assert.True(Voice.EndRecord("d1", "u1", Game.Lua<LuaFunction>("return function(name) vname = name end")));
        Assert.True(Game.Until(() => Game.Lua<string>("return vname") != null));
        Voice.CrealRecord();
        Voice.DownLoad(Game.Lua<string>("return vname"), Game.Lua<LuaFunction>("return function(clip) vclip = clip end"));
        Assert.True(Game.Until(() => Game.Lua<AudioClip>("return vclip") != null));
        AudioClip clip = Game.Lua<AudioClip>("return vclip");
        // The clip is read at 8000 samples a second, so a 1.2 second clip gives 9600 samples, and
        // each must match the input within 1/16000.
        float[] samples = new float[(int)(clip.length * 8000)];
        clip.GetData(samples, 0);
        Assert.True(samples.Length >= 9000);
        Assert.All(samples, (s, i) => Assert.Equal(Microphone.input[i], s, 1 / 16000f));
    }

    [Fact]
    public void HalfSecondRecordingIsDropped()
    {
        Voice.BeginRecord();
        // Half a second of recording is refused, so the null callback is never needed.
        Thread.Sleep(500);
        Assert.False(Voice.EndRecord("d1", "u1", null));
    }

    [Fact]
    public void RecordingThatReachedTheLimitIsKeptWhole()
    {
        using Game game = new Game();
        game.Started();
        Voice.BeginRecord();
        // The stub microphone stops by itself at the limit; up to 25 seconds are allowed for that,
        // and the downloaded clip must be exactly 20 seconds long.
        Assert.True(Game.Until(() => !Microphone.IsRecording(null), 25));
        Assert.True(Voice.EndRecord("d1", "u1", Game.Lua<LuaFunction>("return function(name) vname = name end")));
        Assert.True(Game.Until(() => Game.Lua<string>("return vname") != null));
        Voice.DownLoad(Game.Lua<string>("return vname"), Game.Lua<LuaFunction>("return function(clip) vclip = clip end"));
        Assert.Equal(20f, Game.Lua<AudioClip>("return vclip").length);
    }

    [Fact]
    public void GeneratedQRCodeDecodesBack()
    {
        Texture2D tex = QRCodePicture.GenerateQRcode("https://example.com/r?id=42", 256, 256);
        byte[] rgb = new byte[256 * 256 * 3];
        for (int i = 0; i < rgb.Length; i++)
        {
            // Builds an RGB24 buffer from the red channel: byte i belongs to pixel i / 3, so i =
            // 771 is pixel 257, at x 1 and y 1.
            rgb[i] = (byte)(tex.GetPixel(i / 3 % 256, i / 3 / 256).r * 255);
        }
        BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
        Assert.Equal("https://example.com/r?id=42", reader.Decode(new RGBLuminanceSource(rgb, 256, 256, RGBLuminanceSource.BitmapFormat.RGB24)).Text);
    }

    [Fact]
    public void TakeSavesTheQRCodeAndItsThumbnail()
    {
        using Game game = new Game();
        game.Started();
        string query = null;
        WebApplication web = WebApplication.Create();
        web.Urls.Add("http://127.0.0.1:0");
        web.MapGet("/qr", (HttpRequest request) =>
        {
            query = request.QueryString.Value;
            // A blank 300 by 150 JPEG; the saved thumbnail of 240 by 120 keeps its 2:1 shape.
            return Results.Bytes(new Texture2D(300, 150).EncodeToJPG(), "image/jpeg");
        });
        web.Start();
        string url = web.Urls.First() + "/qr";
        Game.Lua<object>("results = {} take = function(r) results[#results + 1] = r end");
        QRCodePicture.Take(url, "小明", "7", Game.Lua<LuaFunction>("return take"));
        Assert.True(Game.Until(() => Game.Lua<double>("return #results") == 1));
        Assert.Equal("?nick=5bCP5piO&uid=7", query);
        Texture2D thumb = new Texture2D(1, 1);
        thumb.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/qrcode7_thumb.jpg"));
        Assert.Equal((240, 120), (thumb.width, thumb.height));
        query = null;
        // With the trailing true the picture for uid 7 is not fetched again, as query stays null,
        // yet the callback still gets 1; the 404 address gives 0.
        QRCodePicture.Take(url, "小明", "7", Game.Lua<LuaFunction>("return take"), true);
        QRCodePicture.Take(url + "404", "小明", "8", Game.Lua<LuaFunction>("return take"));
        Assert.True(Game.Until(() => Game.Lua<double>("return #results") == 3));
        Assert.Equal("1 1 0", Game.Lua<string>("return table.concat(results, ' ')"));
        Assert.Null(query);
        web.StopAsync().Wait();
    }

    [Fact]
    public void CombanitePicturePastesAndSaves()
    {
        Texture2D back = new Texture2D(120, 60);
        for (int i = 0; i < 120 * 60; i++)
        {
            back.SetPixel(i % 120, i / 120, Color.white);
        }
        QRCodePicture.CombanitePicture(back, QRCodePicture.GenerateQRcode("x", 42, 42), 10, 10, "combined.jpg");
        Texture2D saved = new Texture2D(1, 1);
        saved.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/combined.jpg"));
        // JPEG is lossy, hence loose thresholds: a dark QR pixel near the paste corner, and the
        // untouched white background at 100, 50.
        Assert.True(saved.GetPixel(16, 16).r < 0.2f && saved.GetPixel(100, 50).r > 0.8f);
        Assert.True(File.Exists(Application.persistentDataPath + "/combined_thumb.jpg"));
    }

    [Fact]
    public void ScreenShotSavesAThumbnailOfTheLandscapeWidth()
    {
        using Game game = new Game();
        game.Started();
        TakeScreenShot.Take(Game.Lua<LuaFunction>("return function() shot = true end"));
        Assert.True(Game.Until(() => Game.Lua<bool>("return shot == true")));
        Texture2D thumb = new Texture2D(1, 1);
        thumb.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/screenshot_thumb.jpg"));
        // 240 by 135 is a 16:9 shape at a width of 240.
        Assert.Equal((240, 135), (thumb.width, thumb.height));
    }
}
