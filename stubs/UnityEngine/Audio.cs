// Stands in for the Unity engine: audio sources, clips and the listener, which keep their state and play no sound.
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

    /// <summary>Playing state only: a source plays from Play until Stop; time does not move.</summary>
    public class AudioSource : Behaviour
    {
        private bool m_Playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int timeSamples { get; set; }
        public float time { get; set; }
        public bool isPlaying { get { return m_Playing && clip != null; } }

        public void Play() { m_Playing = true; }
        public void Pause() { m_Playing = false; }

        public void
        Stop()
        {
            m_Playing = false;
            time = 0f;
            timeSamples = 0;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
