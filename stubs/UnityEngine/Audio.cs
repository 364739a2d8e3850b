// Stands in for the Unity engine: audio sources, clips and mixers. They keep their values and play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency };
        }
    }

    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>
    /// Plays nothing but keeps its playback position on unscaled time: it plays from Play (or the end
    /// of a PlayDelayed delay) until Stop, or until the clip's end unless it loops. Play restarts a
    /// source that has played; after Stop or a set time it starts from that time.
    /// </summary>
    public class AudioSource : Behaviour
    {
        readonly Dictionary<AudioSourceCurveType, AnimationCurve> curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        bool playing;
        float startedAt;
        float offset;

        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public bool mute;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;
        public bool playOnAwake = true;
        public int priority = 128;
        public float panStereo;
        public float spatialBlend;
        public float reverbZoneMix = 1;
        public float dopplerLevel = 1;
        public float spread;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1;
        public float maxDistance = 500;

        float Position
        {
            get
            {
                float p = offset + Math.Max(0, Time.unscaledTime - startedAt) * Math.Abs(pitch);
                return loop && clip != null && clip.length > 0 ? p % clip.length : p;
            }
        }

        public float time
        {
            get => playing ? Position : offset;
            set
            {
                offset = value;
                startedAt = Time.unscaledTime;
            }
        }

        public bool isPlaying => playing && clip != null && (loop || Position < clip.length);

        public void Play() => PlayDelayed(0);

        public void PlayDelayed(float delay)
        {
            offset = playing ? 0 : offset;
            playing = true;
            startedAt = Time.unscaledTime + delay;
        }

        public void Stop()
        {
            playing = false;
            offset = 0;
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => curves[type] = curve;

        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => curves.TryGetValue(type, out var c) ? c : null;
    }
}
