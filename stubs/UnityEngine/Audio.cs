// Stand-in of the Unity engine: sound data (clips and sources). Nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] m_data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        // Seconds.
        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.m_data = new float[lengthSamples * channels];
            return clip;
        }

        // Data is interleaved by channel; the offset counts samples per channel.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0)
            {
                return false;
            }
            int start = offsetSamples * channels;
            if (start + data.Length > m_data.Length)
            {
                return false;
            }
            Array.Copy(data, 0, m_data, start, data.Length);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0)
            {
                return false;
            }
            int start = offsetSamples * channels;
            int count = Math.Min(data.Length, Math.Max(0, m_data.Length - start));
            Array.Copy(m_data, start, data, 0, count);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip m_clip;
        private float m_volume = 1f;
        private bool m_playing;

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Math.Clamp(value, 0f, 1f); }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public void Play()
        {
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
        }

        // A temporary object plays the clip and is destroyed once the clip is over.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null)
            {
                Debug.LogError("PlayClipAtPoint: no clip");
                return;
            }
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }
}
