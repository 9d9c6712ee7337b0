// Stand-in for the engine's small services: time, logging, the screen, input, player settings
// (PlayerPrefs, kept in a file under persistentDataPath) and the value types the scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class HideInInspector : Attribute
    {
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Nothing here reads this or runInBackground; the host sets the pace of frames, whereas
        /// Unity caps its frame rate by this value.
        /// </summary>
        public static int targetFrameRate;
        public static bool runInBackground;
        public static readonly string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");

        internal static void Log(string message, string stackTrace, LogType type)
        {
            Console.Error.WriteLine(message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static bool developerConsoleVisible;

        public static void LogError(object message)
        {
            Application.Log(message?.ToString(), Environment.StackTrace, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }
    }

    public static class Screen
    {
        public static int sleepTimeout;
        public static bool fullScreen;
        public static int width = 1280;
        public static int height = 720;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
    }

    public static class Input
    {
        public static bool multiTouchEnabled = true;
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }

    public static class Random
    {
        public static int Range(int min, int max)
        {
            return System.Random.Shared.Next(min, max);
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> _unsaved = new Dictionary<string, int>();

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, int> Read()
        {
            return File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                : new Dictionary<string, int>();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return _unsaved.TryGetValue(key, out int v) || Read().TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            // Values stay in memory until Save; Unity also writes its prefs to disk on quit, which
            // nothing does here.
            _unsaved[key] = value;
        }

        public static void Save()
        {
            Dictionary<string, int> values = Read();
            foreach (KeyValuePair<string, int> p in _unsaved)
            {
                values[p.Key] = p.Value;
            }
            _unsaved.Clear();
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black
        {
            get { return new Color(0f, 0f, 0f); }
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f); }
        }

        public static implicit operator Color32(Color c)
        {
            // Unity clamps each channel to 0..1 first; here r = 1.2 gives 306, which the byte cast
            // wraps to 50.
            return new Color32((byte)Math.Round(c.r * 255), (byte)Math.Round(c.g * 255), (byte)Math.Round(c.b * 255), (byte)Math.Round(c.a * 255));
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }
    }
}

namespace UnityEngine.Networking
{
    // VerCheck imports this namespace and uses none of its types.
    static class UnityWebRequest
    {
    }
}
