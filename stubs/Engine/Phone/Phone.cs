// Stand-ins for the phone's Java classes that AndroidJavaObject reaches: the two security SDKs,
// java.lang.Integer, UnityPlayer.UnitySendMessage and the game's Android plugin. The phone's own
// state (battery, clipboard, room id, the WeChat login code) is set by the host.
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace java.lang
{
    public class Integer
    {
        readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public int intValue()
        {
            return _value;
        }
    }
}

namespace com.cf.msc.sdk
{
    public class AppVest
    {
        static bool _started;

        public static int init(string accessKey, string uuid)
        {
            _started = !string.IsNullOrEmpty(accessKey) && !string.IsNullOrEmpty(uuid);
            return _started ? 0 : -1;
        }

        // The SDK's tunnel to a server listens on this machine; before init there is none.
        public static ServerAddress getServerIPAndPort(string host, int port)
        {
            return _started ? new ServerAddress(IPAddress.Loopback.ToString(), port) : new ServerAddress("", -1);
        }

        public static string getClientIP()
        {
            return Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        }
    }

    public class ServerAddress
    {
        readonly string _ip;
        readonly int _port;

        public ServerAddress(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        public string getServerIp()
        {
            return _ip;
        }

        public java.lang.Integer getServerPort()
        {
            return new java.lang.Integer(_port);
        }
    }
}

namespace cn.ay.clinkapi
{
    public class Api
    {
        public int start(string key)
        {
            return string.IsNullOrEmpty(key) ? -1 : 150;
        }
    }
}

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static void UnitySendMessage(string gameObject, string methodName, string message)
        {
            PlayerLoop.Post(() => GameObject.Find(gameObject)?.SendMessage(methodName, message));
        }
    }
}

namespace com.game.plugin
{
    public class PlatformSDK
    {
        public static float batteryLevel = 100f;
        public static string clipboard = "";
        public static string roomId = "";
        public static string loginCode = "";
        public static string installedApk;

        public void shareLink(int id, string json)
        {
            com.unity3d.player.UnityPlayer.UnitySendMessage("SDKCallBack", "OnShareAction", "");
        }

        public void copyTextToClipboard(string text)
        {
            clipboard = text;
        }

        public float getBatteryLevel()
        {
            return batteryLevel;
        }

        public void wxLogin()
        {
            com.unity3d.player.UnityPlayer.UnitySendMessage("SDKCallBack", "WXGetToken", loginCode);
        }

        public string getRoomID()
        {
            return roomId;
        }

        public void installApk(string path)
        {
            installedApk = path;
        }
    }
}
