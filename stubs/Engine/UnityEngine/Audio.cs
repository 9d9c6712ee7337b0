// Stand-in for the engine's audio: there is no sound card, so playing is a state kept against
// Time.time, and the microphone records the samples that the host puts in Microphone.input;
// once a recording has filled its clip, its position reads 0, as on the engine.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] _samples;
        int _frequency;

        public float length
        {
            get { return (float)_samples.Length / _frequency; }
        }

        /// <summary>
        /// This counts the samples of all channels, so a stereo clip reports twice Unity's samples
        /// and length.
        /// </summary>
        public int samples
        {
            get { return _samples.Length; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = new float[lengthSamples * channels], _frequency = frequency };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_samples, offsetSamples, data, 0, Math.Min(data.Length, _samples.Length - offsetSamples));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            // Data past the clip's end is dropped, and GetData reads none there; Unity wraps both
            // round to the start of the clip.
            Array.Copy(data, 0, _samples, offsetSamples, Math.Min(data.Length, _samples.Length - offsetSamples));
            return true;
        }

        public bool UnloadAudioData()
        {
            _samples = Array.Empty<float>();
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        bool _playing;
        float _time;
        float _playedAt;
        float _oneShotEnd;

        public bool isPlaying
        {
            // After Play this stays true past the clip's end until Pause or Stop, whereas Unity
            // stops a non-looping clip at its end.
            get { return _playing || Time.time < _oneShotEnd; }
        }

        public float time
        {
            get { return _playing ? _time + Time.time - _playedAt : _time; }
        }

        public void Play()
        {
            if (clip != null && !_playing)
            {
                _playing = true;
                _playedAt = Time.time;
            }
        }

        public void Pause()
        {
            _time = time;
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            _time = 0;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            _oneShotEnd = Math.Max(_oneShotEnd, Time.time + clip.length);
        }
    }

    public static class Microphone
    {
        public static float[] input = Array.Empty<float>();
        static AudioClip _clip;
        static int _frequency;
        static float _startedAt;
        static int _position;

        /// <summary>
        /// The loop flag is ignored, so recording ends when the clip is full; Unity wraps round to
        /// the start when loop is true.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            _clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            _frequency = frequency;
            _startedAt = (float)PlayerLoop.clock.Elapsed.TotalSeconds;
            _position = 0;
            return _clip;
        }

        public static void End(string deviceName)
        {
            GetPosition(deviceName);
            _clip = null;
        }

        public static bool IsRecording(string deviceName)
        {
            GetPosition(deviceName);
            return _position < _clip?.samples;
        }

        public static int GetPosition(string deviceName)
        {
            if (_clip != null)
            {
                int due = (int)Math.Min(((float)PlayerLoop.clock.Elapsed.TotalSeconds - _startedAt) * _frequency, _clip.samples);
                float[] heard = new float[due - _position];
                Array.Copy(input, Math.Min(_position, input.Length), heard, 0, Math.Max(0, Math.Min(heard.Length, input.Length - _position)));
                _clip.SetData(heard, _position);
                _position = due;
            }
            return _position < _clip?.samples ? _position : 0;
        }
    }
}
