// Stand-in for Unity's audio: clips keep their samples; there is no audio device, so an
// AudioSource plays nothing.
using System;

namespace UnityEngine
{
    public enum AudioType { WAV }

    public class AudioClip : Object
    {
        private float[] data = new float[0];
        private int channels;

        /// <summary>
        /// Create ignores frequency and stream here, and the clip keeps no frequency, unlike
        /// Unity's AudioClip, which exposes it.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public float spatialBlend;
        public float volume = 1f;
        public float pitch = 1f;

        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { }
    }
}
