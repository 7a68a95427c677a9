// Stand-in for the Unity engine: audio clips and sources. Nothing is heard; plays are reported.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        private float[] samplesData = new float[0];
        private int channels;

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: bad size.");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                samplesData = new float[lengthSamples * channels]
            };
        }

        // Offsets count samples per channel, as in Unity; data is interleaved.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            Array.Copy(data, 0, samplesData, offsetSamples * channels, Math.Min(data.Length, samplesData.Length - offsetSamples * channels));
            return true;
        }

    }

    public sealed class AudioSource : Behaviour
    {
        // The host prints what a player would hear, one line a sound.
        public static Action<string> Played;

        private float vol = 1f;
        private bool playing, audible;
        private float startTime;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        /// <summary>
        /// spatialBlend, the two distances and rolloffMode are only stored in this stub: reported
        /// volumes are never attenuated by position, as Unity's 3D sound is.
        /// </summary>
        public float spatialBlend { get; set; }
        /// <summary>
        /// This stub stores playOnAwake but never plays anything because of it; in Unity a source
        /// with a clip and playOnAwake set starts playing when it is enabled.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        public float volume
        {
            get { return vol; }
            set
            {
                vol = Mathf.Clamp01(value);
                bool now = vol > 0.05f;
                if (now && !audible && loop && isPlaying) Report("loop " + ClipName(clip) + " audible vol " + F(vol));
                audible = now;
            }
        }

        // A one-shot clip ends after its length at the current pitch; a loop plays until stopped.
        public bool isPlaying =>
            playing && isActiveAndEnabled && clip != null
            && (loop || Time.time < startTime + clip.length / Math.Max(0.01f, Math.Abs(pitch)));

        public void Play()
        {
            playing = true;
            startTime = Time.time;
            audible = vol > 0.05f;
            Report("Play " + (loop ? "loop " : "") + ClipName(clip) + " vol " + F(vol));
        }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            Report("PlayOneShot " + clip.name + " vol " + F(volumeScale * vol));
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            Report("PlayClipAtPoint " + clip.name + " at " + position + " vol " + F(Mathf.Clamp01(volume)));
        }

        private static string ClipName(AudioClip c) => c != null ? c.name : "(no clip)";
        private static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
        private static void Report(string line) => Played?.Invoke(line);
    }
}
