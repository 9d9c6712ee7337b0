/*
 * Records microphone audio, uploads it as compressed 16-bit PCM, and downloads other recordings
 * back into AudioClips. BeginRecord must come before EndRecord, which uses the shared _clip.
 * EndRecord converts the samples, caches a playable clip under the generated name, and starts
 * UpLoad. DownLoad first checks that cache by name, so a user's own latest recording plays without
 * a request. The two dictionaries keep one cached clip per user id.
 */
using LuaInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP.Decompression.Zlib;
using System.IO;

public static class Voice {
    /// <summary>
    /// The same 8000 Hz rate is used for recording, for the uploaded data and for the downloaded
    /// clips, so the PCM is interpreted consistently.
    /// </summary>
    public const int SamplingRate = 8000;

    public static string VoiceUpload;
    public static string VoiceDownload;

    /// <summary>
    /// cacheRecordUrlMap maps each user id to its latest recording name, and cacheRecordClipMap
    /// maps that name to its clip. Each new recording evicts that user's previous clip.
    /// </summary>
    private static Dictionary<string, string> cacheRecordUrlMap = new Dictionary<string, string>();
    private static Dictionary<string, AudioClip> cacheRecordClipMap = new Dictionary<string, AudioClip>();
    private static AudioClip _clip;

    public static void BeginRecord() {
        Microphone.End(null);
        // The recording does not loop and is capped at 20 seconds. Calling End first stops any
        // recording still running on the default device.
        _clip = Microphone.Start(null, false, 20, SamplingRate);
    }

    public static bool EndRecord(string desk, string userid, LuaFunction callback) {
        int second;
        int pos = Microphone.GetPosition(null);
        if (Microphone.IsRecording(null)) {
            // While recording, the duration is pos/8000, so 12000 samples counts as 1 second. Once
            // the 20-second limit has stopped the device, the duration is set to 10, which is only
            // used for the under-1-second check.
            second = pos / SamplingRate;
        } else {
            second = 10;
        }
        // The length is taken before Microphone.End. Once recording has stopped, the whole clip
        // (20*8000 = 160000 samples) is used.
        int length = Microphone.IsRecording(null) ? pos : _clip.samples;
        Microphone.End(null);
        if (second < 1) {
            _clip = null;
            return false;
        }
        float[] samples = new float[length];
        _clip.GetData(samples, 0);
        // Ticks (a long) plus the random int is numeric addition, done before any string joining.
        // For example, ticks T and 523 give the number T+523, which is then followed by desk and
        // userid.
        string name = DateTime.Now.Ticks + UnityEngine.Random.Range(100, 999) + desk + userid;

        byte[] bytes = new byte[samples.Length * 2];
        int rescaleFactor = 32767;
        for (int i = 0; i < samples.Length; i++) {
            // Each float in [-1,1] becomes a short scaled by 32767, so 0.5 becomes 16383. The two
            // bytes use the platform order, which DownloadVoice reads back with
            // BitConverter.ToInt16.
            byte[] byteArr = BitConverter.GetBytes((short)(samples[i] * rescaleFactor));
            bytes[i * 2] = byteArr[0];
            bytes[i * 2 + 1] = byteArr[1];
        }

        string lastUrl = null;
        cacheRecordUrlMap.TryGetValue(userid, out lastUrl);
        if (lastUrl != name) {
            if (!string.IsNullOrEmpty(lastUrl)) {
                cacheRecordClipMap.Remove(lastUrl);
            }
            AudioClip clip = AudioClip.Create(name, samples.Length, 1, SamplingRate, false);
            clip.SetData(samples, 0);
            cacheRecordClipMap[name] = clip;
            cacheRecordUrlMap[userid] = name;
        }
        _clip = null;
        GameApplication.Instance.StartCoroutine(UpLoad(bytes, name, callback));
        return true;
    }

    static IEnumerator UpLoad(byte[] data, string filename, LuaFunction callback) {
        // The upload uses zlib Deflate compression, which DownloadVoice reverses. The callback
        // receives the file name once the request finishes, whether or not it succeeded.
        byte[] compressed = DeflateStream.CompressBuffer(data);
        WWWForm form = new WWWForm();
        form.AddField("name", filename);
        form.AddBinaryData("post", compressed, filename);
        WWW www = new WWW(VoiceUpload, form);
        yield return www;
        if (callback != null) {
            callback.Call<string>(filename);
            callback.Dispose();
        }
    }

    public static void CrealRecord() {
        if (_clip != null) {
            _clip.UnloadAudioData();
            _clip = null;
        }
        cacheRecordUrlMap.Clear();
        cacheRecordClipMap.Clear();
    }

    public static void DownLoad(string url, LuaFunction callback) {
        AudioClip clip = null;
        // Keys are recording names, so a url equal to a cached name returns the local clip at
        // once.
        cacheRecordClipMap.TryGetValue(url, out clip);
        if (clip != null) {
            if (callback != null) {
                callback.Call<AudioClip>(clip);
                callback.Dispose();
            }
            return;
        }
        GameApplication.Instance.StartCoroutine(DownloadVoice(url, callback));
    }

    static IEnumerator DownloadVoice(string url, LuaFunction callback) {
        string _url = VoiceDownload + url;
        WWW www = new WWW(_url);
        yield return www;
        if (string.IsNullOrEmpty(www.error)) {
            byte[] bytes = www.bytes;
            bytes = DeflateStream.UncompressBuffer(bytes);
            // Two bytes form one sample, so the sample count is bytes.Length/2. The callback is
            // called only when the request reports no error.
            AudioClip audioClip = AudioClip.Create(url, bytes.Length / 2, 1, SamplingRate, false);
            float[] floatArr = new float[bytes.Length / 2];
            float rescaleFactor = 32767f;
            for (int i = 0; i < floatArr.Length; i++) {
                floatArr[i] = BitConverter.ToInt16(bytes, i * 2) / rescaleFactor;
            }
            audioClip.SetData(floatArr, 0);
            audioClip.name = url;
            if (callback != null) {
                callback.Call<AudioClip>(audioClip);
                callback.Dispose();
            }
        }
    }
}
