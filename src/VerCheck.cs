/*
 * Runs the startup update flow on a FairyGUI loading view. Start records the pointer width, builds
 * the view and runs CheckNet, which fetches an init JSON, reads the pack URL, voice URLs and
 * Android version entry, and then either offers a full app download through DownApp or moves on.
 * When buildApp is set, CheckAssetConfig fetches or reads an asset list, and VersionUpdateCheck
 * runs one Hotupdate per entry in turn before the game starts. Failures show a tip through ShowTip
 * whose OK button restarts a coroutine, and ResetGame purges loaded state and reruns the same
 * flow.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using BestHTTP;
using taurus.unity;
using System.Text;

using FairyGUI;

public class VerCheck : MonoBehaviour {

	public static VerCheck Instance { get; private set; }
	/// <summary>
	/// The view that ShowTip and the progress updates write to; it is disposed just before
	/// StartGame, so it must be recreated before the flow runs again.
	/// </summary>
	private GComponent _version_view = null;
	public bool isDXYGFF = true; //true,代表连接顶象服务器,false跳转本机环境下载资源
	public securityConnection conn; //顶象服务器信息
	public bool isGFF;
	/// <summary>
	/// CheckNet sets isGFF and isDXYGFF to false before testing them, so the init URL is built from
	/// this host and port.
	/// </summary>
	public string configServer = "203.0.113.10:6789"; //配置服务器
	private void Awake()
	{
		Instance = this;
	}

    private void Start()
    {
        
		GameApplication.Instance.isAndroid64bit = IsAndroid64bit();
		
		CreateVersionView ();

		StartCoroutine (CheckNet ());
	}

    internal void ResetGame()
    {
		CreateVersionView();
		StartCoroutine(__WaitReset());
	}

	IEnumerator __WaitReset() {
	
		// Removes the Lua client and clears fonts, packages and resources; the second
		// CreateVersionView below then re-reads the embed config and re-adds the Hotupdate package
		// that this purge cleared.
		Destroy(GameApplication.Instance.GetComponent<DSLuaClient>());
		GC.Collect();

		FontManager.Clear();
		UIPackage.RemoveAllPackages();
		ResourcesManager.DestroyAll();

		CreateVersionView();
		
		// Unity defers Destroy to the end of the frame, so waiting one frame lets the component go
		// before CheckNet starts again.
		yield return null;

		StartCoroutine(CheckNet());
	}

	void CreateVersionView()
	{
		// The embed config and the Hotupdate package must be loaded before CreateObjectFromURL can
		// resolve the Version component.
		ResourcesManager.ReadAssetConfig("base/embed");
		UIPackage.AddPackage("base/embed/ui/Hotupdate");
		if (_version_view != null)
		{
			_version_view.Dispose();
		}
		_version_view = null;

		_version_view = UIPackage.CreateObjectFromURL("ui://Hotupdate/Version").asCom;
		// Inserting at index 0 places the view below the other root children. Centring example: a
		// root 1136 wide and a view 960 wide give x = 88.
		GRoot.inst.AddChildAt(_version_view,0);
		_version_view.x = (GRoot.inst.width - _version_view.width) / 2;
		Debug.LogError(Application.persistentDataPath);
	}

	/// <summary>
	/// 判断 Unity 是运行在 32 位还是 64 位系统
	/// </summary>
	/// <returns><c>true</c>, Unity运行在64位系统, <c>false</c>, Unity运行在32位系统</returns>
	public bool IsAndroid64bit()
	{
		// 判断 IntPtr 的大小, 在 32 位平台下值是 4, 在 64 位平台下值是 8
		if (IntPtr.Size == 8)
		{
			return true;
		}
		else{
			return false;
		}
	}
    IEnumerator CheckNet() {

		string data = string.Empty;

		isDXYGFF = false;
		isGFF = false;
		string init_url = "http://" + configServer + "/NewFKtest/config/init2_1.json";
		if (isGFF || isDXYGFF)
		{
			if (isGFF)
			{
			if (0 != AppVest.init("YOUR_GUARD_KEY", "YOUR_ACCREDIT_KEY"))
			{
				ShowTip("GF init failed!", () =>
				{
				StartCoroutine(CheckNet());
				});
			}

			conn.ip = string.Empty;
			conn.port = 0;
			// The call fills conn through ref, and a nonzero result stops this run behind a retry
			// tip.
			if (0 != AppVest.getServerIPAndPort(ref conn, "", 5021))
			{
				ShowTip("getServerIPAndPort failed!", () =>
				{
				StartCoroutine(CheckNet());
				});
				yield break;
			}
			}
			else
			{
				// Any return value other than 150 shows a retry tip.
				if (150 != DxyVest.Start("YOUR_DXY_ACCREDIT_KEY"))
				{	
					Debug.LogError("wwwwwwwwwwwwwwwwwwwwwww         init failed");
					ShowTip("GF init failed!", () =>
					{
					StartCoroutine(CheckNet());
					});
				}

			conn.ip = "127.0.0.1";
			conn.port = 6789;
			}

			init_url = "http://" + conn.ip+":"+conn.port +"/NewFKtest/config/init2_1.json";
			Debug.LogError("init_url : " + init_url);
		}
		// The 5-second limit runs from the last rise in progress, not from the start. A download
		// that advances every 4.9 seconds never times out, while one stuck at 0.3 for 5 seconds
		// shows the tip.
		float downTimeOut = 5f;
		using (WWW request = new WWW(init_url))
		{

			float timeOut = Time.time;
			float process = request.progress;
			while (request != null && !request.isDone)
			{
				if (process < request.progress)
				{
					timeOut = Time.time;
					process = request.progress;
				}

				if (Time.time - timeOut > downTimeOut)
				{
					ShowTip("资源配置下载失败，请检查您的网络设置!", () => StartCoroutine(CheckNet()));
					yield break;

				}

				yield return null;
			}
			// Yielding on a request that is already done resumes at once.
			yield return request;

			if (string.IsNullOrEmpty(request.error))
			{
				data = request.text;
				GameApplication.Instance.GameInfo = data;
				Hashtable reqInfo = Json.Deserialize(data) as Hashtable;

				Hotupdate.PackUrl = (string)reqInfo["pack_url"];

				Hashtable _plat_data = reqInfo["Android"] as Hashtable;
				
				// The key is "check" followed by AppVersion.ToString(). When it is present and
				// true, HideSdk is set, which skips the forced-update comparison below.
				object checkVer = _plat_data[string.Format("check{0}", GameApplication.AppVersion.ToString())];
				if(null != checkVer)
				{
					bool isCheck = (bool)checkVer;
					if(isCheck)
					{
						GameApplication.HideSdk = true;
						GameApplication.Instance.accountTest = false;
					}
				}
				Version server_version = new Version((string)_plat_data["version"]);
				if(!GameApplication.HideSdk)
				{
					// max_version is compared first and min_version breaks ties. Local 1.3 against
					// server 2.0 updates, local 2.1 against 2.3 updates, and local 2.3 against 2.1
					// goes on.
					if (GameApplication.AppVersion.max_version < server_version.max_version ||
					(GameApplication.AppVersion.max_version == server_version.max_version && 
					GameApplication.AppVersion.min_version < server_version.min_version))
					{
						ShowTip("您版本需要更新!", () => StartCoroutine(DownApp((string)_plat_data["appurl"], server_version.ToString())));
						yield break;
					}
				}

				Voice.VoiceUpload = reqInfo["voice_upload_url"] as string;
				Voice.VoiceDownload = reqInfo["voice_download_url"] as string;

				// Without buildApp no asset check runs: the server version is stored and the game
				// starts directly.
				if(!GameApplication.Instance.buildApp)
				{
					GameApplication.AppVersion.FillData(server_version);
					_version_view.Dispose();
					GameApplication.Instance.StartGame();
				}
				else
				StartCoroutine(CheckAssetConfig(server_version));
			}
			else
			{
				ShowTip("资源配置下载失败，请检查您的网络设置!", () => StartCoroutine(CheckNet()));
			}
		}
    }

	IEnumerator CheckAssetConfig(Version server_version)
	{
		GObject v_tex_info = _version_view.GetChild("tex_info");

		Version local_version = Hotupdate.GetLocalVersion(string.Empty);
		ArrayList asset_config_list = null;
		// The list is downloaded when there is no local version or when ContainAll returns true;
		// otherwise the cached list for server_version is read from PACK_PATH.
		if (local_version == null || local_version.ContainAll(server_version))
		{
			string asset_config_url = "";
            if (!isGFF)
            {
				asset_config_url =  string.Format("{0}/config/asset_config{1}.json", Hotupdate.PackUrl, server_version.ToString());
			}
            else
            {
				asset_config_url = string.Format("http://{0}/NewFKtest/config/asset_config{1}.json", conn.ip + ":" + conn.port, server_version.ToString());
			}
			
			float downTimeOut = 5f;
        	using (WWW request = new WWW(asset_config_url))
			{
				float timeOut = Time.time;

				float process = request.progress;
				while (request != null && !request.isDone)
				{
					if (process < request.progress)
					{
						timeOut = Time.time;
						process = request.progress;
					}

					if (Time.time - timeOut> downTimeOut)
					{
						ShowTip("游戏配置下载异常，请检查您的网络设置!", () => StartCoroutine(CheckNet()));
						yield break;
					}

					yield return null;
				}
				yield return request;
				if (string.IsNullOrEmpty(request.error))
				{
					
					
					string asset_config_text = request.text;
					asset_config_list = Json.Deserialize(asset_config_text) as ArrayList;
					if (null == asset_config_list)
					{
						// This retry and the one below restart only CheckAssetConfig with the same
						// server_version, not CheckNet.
						ShowTip("游戏配置下载异常，请检查您的网络设置!", () => StartCoroutine(CheckAssetConfig(server_version)));
						yield break;
					}

					v_tex_info.text = "正在检查资源。。。";
					GSlider _pd = _version_view.GetChild("pb_progress").asSlider;
					_pd.value = 0;

					// The callback sets this flag, and the loop below polls it once per frame
					// until VersionUpdateCheck reports it has finished.
					bool ver_check = false;
					StartCoroutine(VersionUpdateCheck(asset_config_list, (progress, finish) =>
					{
						_pd.value = progress * 100;
						ver_check = finish;
					}, v_tex_info));


					while (!ver_check)
					{
						yield return null;
					}

					// The list and version.txt are written only after every entry has updated, so
					// a run stopped mid-update does not record server_version.
					File.WriteAllText(string.Format("{0}asset_config{1}.json", ResourcesManager.PACK_PATH, server_version.ToString() ), asset_config_text, System.Text.Encoding.UTF8);
					File.WriteAllText(ResourcesManager.PACK_PATH + "version.txt", server_version.ToString(), System.Text.Encoding.UTF8);
				}
				else
				{
					ShowTip("游戏资源下载失败，请检查您的网络设置!", () => StartCoroutine(CheckAssetConfig(server_version)));
					yield break;

				}

			}
		}
		else
		{
			string asset_config_path = ResourcesManager.PACK_PATH + "asset_config" + server_version.ToString() + ".json";
			try
			{
				string asset_config_text = File.ReadAllText(asset_config_path);
				asset_config_list = Json.Deserialize(asset_config_text) as ArrayList;

				// A missing file, a null list, which makes foreach throw, or an entry that is not
				// a Hashtable all end in the catch below.
				foreach (Hashtable item in asset_config_list)
				{
					ResourcesManager.ReadAssetConfig("base/" + item["name"]);

				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				ShowTip("游戏资源损坏，请重新安装新包!", () => StartCoroutine(CheckAssetConfig(server_version)));
				yield break;
			}
		}

		GameApplication.AppVersion.FillData(server_version);
		v_tex_info.text = "正在加载资源请稍后。。";
		// Waiting one frame lets the loading text draw before the view is disposed.
		yield return null;
		_version_view.Dispose();
		GameApplication.Instance.StartGame();
	}


	IEnumerator VersionUpdateCheck(ArrayList asset_config_list, Action<float, bool> onback, GObject tip)
	{
		// Every entry starts from Version.DEFUALT as its local version, with the target taken from
		// the entry's "ver" field.
		Version local_version = Version.DEFUALT;
		for (int i = 0; i < asset_config_list.Count; i++)
		{
			Hashtable item = asset_config_list[i] as Hashtable;
			string b_path = "base/" + item["name"].ToString();


			Hotupdate version_update = new Hotupdate(b_path + "/", local_version, new Version((string)item["ver"]));
			version_update.AssetName = b_path;
			version_update.HideDetail = true;
			version_update.SetTipCallback((text, callback) => ShowTip(text, callback));

			version_update.LoadAsset();

			// Entries update one after another: each Hotupdate's progress and tip text are pushed
			// every frame until it is Done, and its config is registered before the next entry
			// starts.
			while (!version_update.Done)
			{

				onback(version_update.Progress, false);
				tip.text = version_update.TextTip;
				yield return null;
			}
			ResourcesManager.ReadAssetConfig(b_path);
		}
		onback(1, true);
	}

	/// <summary>
	/// Streams the new package to persistentDataPath/update{version}.apk and hands it to the
	/// platform installer when the request succeeds.
	/// </summary>
	IEnumerator DownApp(string appurl, string version)
	{
		GObject v_tex_info = _version_view.GetChild("tex_info");
		v_tex_info.text = "正在下载新的安装包(0KB/0KB)";
		GSlider _pd = _version_view.GetChild("pb_progress").asSlider;
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(appurl));
		request.EnableTimoutForStreaming = false;
		request.UseStreaming = true;
		request.IsKeepAlive = true;
		request.Send();
		string filePath = Application.persistentDataPath + "/update" + version + ".apk";
		// A file left by an earlier attempt is removed, so the first fragment batch creates a
		// fresh file.
		if (File.Exists(filePath))
		{
			File.Delete(filePath);
		}
		FileStream stream = null;

		// Fragments are written as they arrive, and the file is created lazily. Example: 512000 of
		// 2048000 bytes shows 500KB/2000KB with a slider value of 25.
		request.OnProgress += (BestHTTP.HTTPRequest originalRequest, int downloaded, int downloadLength) =>
		{
			v_tex_info.text = string.Format("正在下载新的安装包({0}KB/{1}KB)", downloaded / 1024, downloadLength / 1024);
			_pd.value = (float)downloaded / downloadLength * 100;
			List<byte[]> frams = originalRequest.Response.GetStreamedFragments();
			if (null != frams)
			{
				if(null == stream) {
			
					stream = File.Create(filePath); 

				}

				foreach (var fram in frams)
					{
						stream.Write(fram, 0, fram.Length);
					}
			}
		};

		while (request.State < BestHTTP.HTTPRequestStates.Finished)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1);
		if (stream != null)
		{
			stream.Dispose();
		}

		// Detaching the handler after the stream is closed keeps later callbacks from writing to
		// it.
		request.OnProgress = null;
		if (request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.IsSuccess)
		{
			// The old resource pack is removed only after a successful download, right before the
			// install call.
			DeleteOldPack();
			PlatformAndroid.Instance.UpdateApp(filePath);
		} else {
			ShowTip("请检查您的网络设置!", () => StartCoroutine(DownApp(appurl, version)));
		}

	}

	public void ShowTip(string text, Action callback)
	{
		Controller ctr_state = _version_view.GetController("state");
		ctr_state.selectedIndex = 1;
		_version_view.GetChild("tex_tip").text = text;
		// Set replaces any earlier handler, so only the most recent tip's callback runs; the click
		// returns the controller to index 0 before calling it.
		_version_view.GetChild("btn_ok").onClick.Set(() =>
		{
			ctr_state.selectedIndex = 0;
			if (null != callback)
			{
				callback();
			}
		});
	}

	public static void DeleteOldPack()
	{
		string path = ResourcesManager.RES_PATH;
		string ver_path = path + "version.txt";
		if (File.Exists(ver_path))
		{
			File.Delete(ver_path);
		}
		if (Directory.Exists(path))
		{
			// Deletes RES_PATH recursively, including everything beneath it.
			Directory.Delete(path, true);
		}
	}
}
