// Stand-in for the taurus framework: its network client (there is no game server here, so there
// is nothing to connect or pump) and its ResourcesManager, which registers the assets that a
// bundle's asset_config.json names (in the download folder, else shipped with the app) and loads
// them; an AudioClip is 16-bit mono PCM at 8000 Hz.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace taurus.client
{
    public static class NetManager
    {
        public static int TIMEOUT_TIME = 5;
        public static bool debug_print = true;
    }
}

namespace taurus.unity
{
    public static class TaurusUnity
    {
        public static void init()
        {
        }

        public static void update()
        {
        }

        public static void destroy()
        {
        }
    }

    public static class ResourcesManager
    {
        public static readonly string PACK_PATH = Application.persistentDataPath + "/res/";
        public static readonly string RES_PATH = PACK_PATH;
        static readonly Dictionary<string, Dictionary<string, string>> _groups = new Dictionary<string, Dictionary<string, string>>();

        public static void ReadAssetConfig(string bundle)
        {
            string dir = Path.Combine(PACK_PATH, bundle);
            if (!File.Exists(Path.Combine(dir, "asset_config.json")))
            {
                dir = Path.Combine(AppContext.BaseDirectory, bundle);
            }
            Dictionary<string, string> assets = new Dictionary<string, string>();
            foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "asset_config.json"))).RootElement.EnumerateObject())
            {
                assets[p.Name] = Path.Combine(dir, p.Value.GetString());
            }
            _groups[bundle] = assets;
        }

        public static T LoadObject<T>(string path) where T : UnityEngine.Object
        {
            foreach (string group in _groups.Keys)
            {
                T asset = LoadObjectByGroup<T>(path, group);
                if (asset != null)
                {
                    return asset;
                }
            }
            return null;
        }

        public static T LoadObjectByGroup<T>(string path, string group) where T : UnityEngine.Object
        {
            if (!_groups.TryGetValue(group, out Dictionary<string, string> assets) || !assets.TryGetValue(path, out string file) || typeof(T) != typeof(AudioClip))
            {
                return null;
            }
            byte[] pcm = File.ReadAllBytes(file);
            float[] samples = new float[pcm.Length / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = BitConverter.ToInt16(pcm, i * 2) / 32767f;
            }
            AudioClip clip = AudioClip.Create(path, samples.Length, 1, 8000, false);
            clip.SetData(samples, 0);
            return clip as T;
        }

        public static void DestroyAll()
        {
            _groups.Clear();
        }
    }
}
