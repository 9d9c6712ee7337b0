/*
 * Thin bridges from Unity to a Java class through AndroidJavaObject: each method creates a new
 * instance of that class, calls one of its static methods, and turns the result into C# values or
 * return codes.
 */
using System.Text;
using UnityEngine;

public class AppVest
{
	private const string packageName = "com.cf.msc.sdk.AppVest";

	public static int init(string accesskey, string uuid)
	{
		AndroidJavaObject appVest = new AndroidJavaObject(packageName);
		return appVest.CallStatic<int>("init", accesskey, uuid);
	}

	public static int getServerIPAndPort(ref securityConnection conn, string host, int port)
	{
		AndroidJavaObject appVest = new AndroidJavaObject(packageName);
		AndroidJavaObject serverInfo = appVest.CallStatic<AndroidJavaObject>("getServerIPAndPort", host, port);
		AndroidJavaObject serverPort = serverInfo.Call<AndroidJavaObject>("getServerPort");
		conn.port = serverPort.Call<int>("intValue");
		conn.ip = serverInfo.Call<string>("getServerIp");
		// Succeeds only when the Java side gave both a non-empty IP and a port other than -1; conn
		// is filled either way.
		if (conn.ip != "" && conn.port != -1)
		{
			return 0;
		}
		return -1;
	}

	public static int getClientIP(StringBuilder buffer, int buf_size)
	{
		AndroidJavaObject appVest = new AndroidJavaObject(packageName);
		// The Java string is appended to whatever buffer already holds, and 0 is returned whatever
		// that string was.
		string value = appVest.CallStatic<string>("getClientIP");
		buffer.Append(value);
		return 0;
	}
}
