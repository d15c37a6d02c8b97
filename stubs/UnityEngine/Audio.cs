// Stands in for the Unity engine: audio sources, clips and the listener, which keep their state and play no sound.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public class AudioClip : Object
    {
        public int samples { get; internal set; }
        public int frequency { get; internal set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
    }

    /// <summary>Playing state only: a source plays from Play until Stop; a one-shot leaves it as it is.</summary>
    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        [System.NonSerialized]
        private List<AudioClip> m_Started = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int timeSamples { get; set; }
        public bool isPlaying { get { return m_Playing && clip != null; } }

        public void
        Play()
        {
            m_Playing = true;
            m_Started.Add(clip);
        }

        /// <summary>Plays from now on, as Play, the delay being time this stand-in does not keep.</summary>
        public void
        PlayDelayed(float delay)
        {
            Play();
        }

        public void
        PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            m_Started.Add(clip);
        }

        /// <summary>What the device's speaker gave out (the host reads it; not Unity's): the clips this source started
        /// since the last call.</summary>
        public List<AudioClip>
        TakeStartedClips()
        {
            List<AudioClip> started = m_Started;
            m_Started = new List<AudioClip>();
            return started;
        }

        public void
        Stop()
        {
            m_Playing = false;
            timeSamples = 0;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
