/*
 * Forwards each platform call to a single Java object of com.game.plugin.PlatformSDK, which is
 * created on first use and shared through the Instance singleton. Battery level and room id come
 * back as the Java calls' return values.
 */
using UnityEngine;

public class PlatformAndroid
{
	private const string packageName = "com.game.plugin.PlatformSDK";

	public static readonly PlatformAndroid Instance = new PlatformAndroid();

	private AndroidJavaObject _sdk;

	private AndroidJavaObject Sdk
	{
		get { return _sdk ?? (_sdk = new AndroidJavaObject(packageName)); }
	}

	public void ShareLink(int id, string json)
	{
		Sdk.Call("shareLink", id, json);
	}

	public void CopyTextToClipboard(string text)
	{
		Sdk.Call("copyTextToClipboard", text);
	}

	public float GetBatteryLevel()
	{
		return Sdk.Call<float>("getBatteryLevel");
	}

	public void WXLogin()
	{
		Sdk.Call("wxLogin");
	}

	public string GetRoomID()
	{
		return Sdk.Call<string>("getRoomID");
	}

	public void UpdateApp(string apkPath)
	{
		Sdk.Call("installApk", apkPath);
	}
}
