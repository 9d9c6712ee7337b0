/*
 * Scene singleton that sets up the app and bridges Lua scripts to platform and audio services.
 * Awake stores itself in Instance, applies screen, frame-rate and network settings, and loads the
 * saved volumes. Start hooks the SDK auth and share callbacks, and StartGame adds the DSLuaClient,
 * whose pause and resume hooks receive Unity's pause events. Update pumps TaurusUnity and matches
 * music playback to the volume and StopMusic. Lua callbacks for share and login are held in fields
 * until the platform answers.
 */
using UnityEngine;
using LuaInterface;
using FairyGUI;
using taurus.unity;
using taurus.client;
using System.IO;

public class GameApplication : MonoBehaviour
{
    public static GameApplication Instance;
    [HideInInspector]
    public bool isAndroid64bit;
    [NoToLua] public static readonly Version AppVersion = new Version("1.0.0");
    public static bool HideSdk = false;

    public bool buildApp = false;                   //是否是外包
    public bool printLog = false;                   //是否打印log
    public bool accountTest = false;                //使用Editor账人登录
    private DSLuaClient _luaClient;
    public AudioSource musicSource;
    public AudioSource voiceSource;
    private int _musicValue;
    private int _soundValue;
    public int StopMusic { set; get; } = 0;

    TestConsole _console;           //测试用
    ExceptionReporter _ex_reporter; //bug上报

    public string GameInfo { get; set; }
    private void Awake()
    {
        TaurusUnity.init();
        // Forced on whatever the inspector value is, so the !buildApp branches below (early
        // returns, battery 100) and the loader choice in DSLuaClient take the build path.
        buildApp = true;
        accountTest = false;
        Instance = this;
        _ex_reporter = new ExceptionReporter();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 60;
        Application.runInBackground = true;
        Screen.fullScreen = true;
        Debug.developerConsoleVisible = false;
        Input.multiTouchEnabled = false;
        // Starts at 0, and the SoundValue setter below then applies the saved value; if the saved
        // value is 0 the setter skips, and the volume stays 0 as set here.
        Stage.inst.soundVolume = 0;
        // With no saved entry both default to 50, giving volume 0.5; the setters also write the
        // value back to PlayerPrefs.
        MusicValue = PlayerPrefs.GetInt("music", 50);
        SoundValue = PlayerPrefs.GetInt("sound", 50);
        NetManager.TIMEOUT_TIME = 10;
        NetManager.debug_print = false;
    }

    private void Start()
    {
        SDKCallBack.Instance.AuthCallback = __OnWXCallBack;
        SDKCallBack.Instance.ShareCallback = _OnSharecallback;
    }

    internal void StartGame()
    {
        _luaClient = gameObject.AddComponent<DSLuaClient>();
    }

    public void RestartGame()
    {
        // Only the reference is dropped here and the component stays on the object, but pause and
        // resume no longer reach Lua while the field is null.
        _luaClient = null;
        Voice.CrealRecord();
        VerCheck.Instance.ResetGame();
    }

    private void Update()
    {
        TaurusUnity.update();
        __PlayMusic();
    }

    void OnApplicationPause(bool state)
    {
        // state false means the app resumed and true means it is pausing; each is forwarded to the
        // matching Lua function.
        if (!state)
        {
            if (_luaClient != null)
            {
                _luaClient.OnApplicationActive();
            }
        }
        else
        {
            if(_luaClient != null)
            {
                _luaClient.OnApplicationPause1();
            }
        }
    }

    void OnApplicationQuit()
    {
        TaurusUnity.destroy();
    }

    /// <summary>
    /// Reloads every .lua file under the bundle's folder. For example, bundle a.b and file
    /// luaResDir/a/b/ui/main.lua give the relative path ui/main.lua, then ui/main, then the module
    /// name a.b.ui.main. game_data["bundle"] must be a string and the folder must exist, or the
    /// cast or Directory.GetFiles throws.
    /// </summary>
    public void UnExtendLua(LuaTable game_data)
    {
        string bundle = (string)game_data["bundle"];
        string dir = bundle.Replace('.','/');
        string[] d = Directory.GetFiles(LuaConst.luaResDir + "/" + dir, "*.lua", SearchOption.AllDirectories);
        foreach (var item in d)
        {
            string lua_name = bundle + "." + Path.ChangeExtension(Path.GetRelativePath(LuaConst.luaResDir + "/" + dir, item), null).Replace(Path.DirectorySeparatorChar, '.');
            (LuaClient.Instance as DSLuaClient).Reload(lua_name);
        }
    }

    #region 分享
    LuaFunction _share_callback;
    public void ShareLink(int id, string json_data, LuaFunction callback)
    {
        if (!buildApp)
        {
            return;
        }
        // Only one share callback is kept; a new request replaces the stored one.
        _share_callback = callback;
        PlatformAndroid.Instance.ShareLink(id, json_data);
    }

    private void _OnSharecallback()
    {
        if(_share_callback != null)
        {
            // Called with 1, then disposed and cleared, so each stored callback fires at most
            // once.
            _share_callback.Call<int>(1);
            _share_callback.Dispose(); 
            _share_callback = null;
        }
    }
    #endregion

    public void CopyToClipboard(string input)
    {
        PlatformAndroid.Instance.CopyTextToClipboard(input);
    }

    public int GetBatteryLevel()
    {
        if(!buildApp)
        {
            // Reported as 100 when not a build; otherwise the platform level is floored, so 57.9
            // becomes 57.
            return 100;
        }
        return Mathf.FloorToInt(PlatformAndroid.Instance.GetBatteryLevel());
    }

    public void InitBugly(string androidID, string iosID)
    {
        if (_ex_reporter != null)
        {
            _ex_reporter.init(androidID, iosID);
        }
    }

    public void SetBuglyUserID(string userid)
    {
        if (_ex_reporter != null)
        {
            _ex_reporter.setUserID(userid);
        }
    }

    public void AddBuglyUserValue(string key, string value)
    {
        if (_ex_reporter != null)
        {
            _ex_reporter.AddUserValue(key, value);
        }
    }

    private LuaFunction _wxlogin_callback;

    //微信回调通知
    private void __OnWXCallBack(int result, string json)
    {
        if (_wxlogin_callback != null)
        {
            _wxlogin_callback.Call(result, json);
            // Result 10 keeps the callback for later notifications, and any other result disposes
            // and clears it after the call; results 10 then 0 invoke it twice and release it after
            // the second.
            if(result != 10)
            _wxlogin_callback.Dispose();
        }

        if(result != 10)
        _wxlogin_callback = null;
    }

    public void WXLogin(LuaFunction callback)
    {
        if (!buildApp)
        {
            return;
        }
        _wxlogin_callback = callback;
        PlatformAndroid.Instance.WXLogin();
    }

    //---------------------获取房间----------------
    //获取房间
    public string GetRoomID()
    {
        return PlatformAndroid.Instance.GetRoomID();
    }

    #region 播放音乐
    public void PlayMuisc(string path)
    {
        AudioClip audio = ResourcesManager.LoadObject<AudioClip>(path);
        // Only assigns the clip; __PlayMusic in Update starts it once music volume is at least 5
        // and StopMusic is 0.
        musicSource.clip = audio;
    }

    public void PlayMuisc(string groupName, string path)
    {
        AudioClip audio = ResourcesManager.LoadObjectByGroup<AudioClip>(path, groupName);
        musicSource.clip = audio;
    }

    public void PlayVoice(AudioClip clip)
    {
        voiceSource.PlayOneShot(clip);
    }

    public void PlaySound(string path)
    {
        // Sound volumes below 5 count as muted, so nothing is loaded or played; SoundValue 4 is
        // silent.
        if (_soundValue < 5)
        {
            return;
        }
        AudioClip audio = ResourcesManager.LoadObject<AudioClip>(path);
        Stage.inst.PlayOneShotSound(audio);
    }

    public void PlaySound(string groupName, string path)
    {
        if (_soundValue < 5)
        {
            return;
        }
        AudioClip audio = ResourcesManager.LoadObjectByGroup<AudioClip>(path, groupName);
        Stage.inst.PlayOneShotSound(audio);
    }

    private void __PlayMusic()
    {
        // Runs every frame. At music volume 5 or more, StopMusic above 0 pauses the track and 0
        // resumes or starts it. Below 5 the track is stopped, so it starts from the beginning when
        // the volume is raised again.
        if (_musicValue >= 5)
        {
            if (StopMusic > 0)
            {
                if (musicSource.isPlaying)
                {
                    musicSource.Pause();
                }
            }
            else
            {
                if (!musicSource.isPlaying)
                {
                    musicSource.Play();
                }
            }
        }
        else if (musicSource.isPlaying)
        {
            musicSource.Stop();
        }
    }

    public int MusicValue
    {
        get {
            return _musicValue; 
        }
        set {
            if (_musicValue != value)
            {
                _musicValue = value;
                // Volume is the 0-100 value divided by 100, so 50 gives 0.5; the new value is
                // saved at once.
                musicSource.volume = _musicValue / 100f;
                PlayerPrefs.SetInt("music", _musicValue);
                PlayerPrefs.Save();
            }
        }
    }

    public int SoundValue
    {
        get { return _soundValue; }
        set
        {
            if (_soundValue != value)
            {
                _soundValue = value;
                Stage.inst.soundVolume = _soundValue / 100f;
                PlayerPrefs.SetInt("sound", _soundValue);
                PlayerPrefs.Save();
            }
        }
    }
    #endregion
    #region 百度地图相关
    public void InitBaiduMap(string id)
    {
    }
    #endregion
}
