/*
 * Logs a marker at error level, then creates the Java object and calls its instance method start
 * with the key, returning its int.
 */
using UnityEngine;

public class DxyVest
{
    static private string packageName = "cn.ay.clinkapi.Api";

    static public int Start(string key)
	{
        Debug.LogError("bluesheet,dxyvest:start");
		AndroidJavaObject obj = new AndroidJavaObject(packageName);
        return obj.Call<int>("start", key);
	}
}
