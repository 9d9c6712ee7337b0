using System.Text;
using UnityEngine;

public class AppVest
{
	private const string packageName = "com.cf.msc.sdk.AppVest";

	public static int init(string accesskey, string uuid)
	{
		AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.cf.msc.sdk.AppVest");
		return androidJavaObject.CallStatic<int>("init", new object[2] { accesskey, uuid });
	}

	/// <summary>
	/// The SDK reports the port as a boxed Java Integer, so it is unwrapped with intValue before
	/// the empty-IP and -1 checks.
	/// </summary>
	public static int getServerIPAndPort(ref securityConnection conn, string host, int port)
	{
		AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.cf.msc.sdk.AppVest");
		AndroidJavaObject androidJavaObject2 = androidJavaObject.CallStatic<AndroidJavaObject>("getServerIPAndPort", new object[2] { host, port });
		AndroidJavaObject androidJavaObject3 = androidJavaObject2.Call<AndroidJavaObject>("getServerPort");
		conn.port = androidJavaObject3.Call<int>("intValue");
		conn.ip = androidJavaObject2.Call<string>("getServerIp");
		// Returns 0 only when the SDK gave both a non-empty IP and a port other than -1; otherwise
		// -1.
		if (conn.ip != "" && conn.port != -1)
		{
			return 0;
		}
		return -1;
	}

	/// <summary>
	/// buf_size is ignored and the string is appended, so callers must pass a fresh or emptied
	/// builder.
	/// </summary>
	public static int getClientIP(StringBuilder buffer, int buf_size)
	{
		AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.cf.msc.sdk.AppVest");
		string value = androidJavaObject.CallStatic<string>("getClientIP");
		buffer.Append(value);
		return 0;
	}
}
